// Small replacement for Odin Inspector's SerializedMonoBehaviour (Sirenix.OdinInspector): a plain MonoBehaviour,
// since what Odin adds is the editor's serialization, which the engine stand-in's Instantiate and the scene built in code cover.
namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : UnityEngine.MonoBehaviour
    {
    }
}
