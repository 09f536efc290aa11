// Stand-in of the Unity engine (UnityEngine.EventSystems), written for running the game's scripts
// here. The game only imports the namespace, so it holds a placeholder.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
}
