/*
 * A clipboard whose contents can be restored from a JSON string.
 */
using Newtonsoft.Json;

public interface IClipboard {
   void Deserialize(string json);
}
