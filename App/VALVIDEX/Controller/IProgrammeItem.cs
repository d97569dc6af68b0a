/*
 * Declares a minimal item contract exposing only a read-only int UniqueId.
 */
namespace VALVIDEX.Controller {
  public interface IProgrammeItem {
    int UniqueId { get; }
  }
}
