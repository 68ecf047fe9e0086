// Stand-in for UnityEngine.Video: a video player keeps its time and playing state (no decoding).
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public double time;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }
}
