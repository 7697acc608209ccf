// Stand-in for the engine's WWW audio part: the fetched file as an AudioClip (WAV or Ogg Vorbis).
namespace UnityEngine
{
    public partial class WWW : System.IDisposable
    {
        public AudioClip GetAudioClip()
        {
            if (error != null) Debug.LogWarning("Cannot load audio: " + error);
            return AudioClip.Decode(request.IsCompletedSuccessfully ? request.Result : new byte[0], "");
        }

        public void Dispose() { }
    }
}
