namespace UnityEngine.UI
{
    /// <summary>
    /// Holds only empty Start and Update methods.
    /// </summary>
    public class TestCompression : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
