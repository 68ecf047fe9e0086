// Stand-in for UnityEngine (audio): no sound device; sources keep their clip, volume, pitch and playing state.
namespace UnityEngine
{
    public class AudioClip : Object { }
    public class AudioSource : Behaviour { }
}
namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}
