// Stand-in for Millipede.Core's audio engine and resource loader. There is no sound device: Play prints
// "sound <id>" and gives a blank voice of no length; the engine keeps which sounds are loaded.
using System;
using System.Collections.Generic;

namespace Millipede.Core
{
    public enum AudioPlayMode { Immediate, Single, Queued }

    public class Sound
    {
        public double GetDuration()
        {
            return 0;
        }
    }

    public class AudioEngine
    {
        readonly HashSet<string> loaded = new HashSet<string>();

        internal IEnumerable<string> Loaded { get { return loaded; } }

        public Sound Play(string id, float volume = 1, float pan = 0, bool loop = false)
        {
            Console.WriteLine("sound {0}", id);
            return new Sound();
        }

        public Sound Load(string id, string group, bool streamed, AudioPlayMode mode, int voiceCount)
        {
            loaded.Add(id);
            return new Sound();
        }

        public bool IsLoaded(string id)
        {
            return loaded.Contains(id);
        }

        public void ClearSound(string id)
        {
            loaded.Remove(id);
        }

        public void Clear()
        {
            loaded.Clear();
        }

        public void Synchronise()
        {
        }
    }

    public class ResourceLoader
    {
        readonly AudioEngine audio;

        public ResourceLoader(AudioEngine audio)
        {
            this.audio = audio;
        }

        public IEnumerable<string> AudioResourceNames { get { return audio.Loaded; } }

        public void LogResource(string name, string kind)
        {
            Logger.Warn("ResourceLoader", string.Format("missing {0} {1}", kind, name));
        }
    }
}
