// Stand-in for the Unity engine (UnityEngine.Playables): declared for the files that import it.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour { public void Play() { } public void Stop() { } }
}
