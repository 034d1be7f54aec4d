// Stands in for Plugin.SimpleAudioPlayer (CrossSimpleAudioPlayer.Current), on a machine without a
// speaker: the player keeps the loaded sound and prints what it would play and when it stops.
using System;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Loop { get; set; }

        bool Load(string fileName);

        void Play();

        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new ConsoleAudioPlayer();
    }

    class ConsoleAudioPlayer : ISimpleAudioPlayer
    {
        string sound;
        bool playing;

        public bool Loop { get; set; }

        public bool Load(string fileName)
        {
            Stop();
            sound = fileName;
            return true;
        }

        public void Play()
        {
            if (sound == null)
                return;
            playing = true;
            Console.WriteLine("[audio] playing " + sound + (Loop ? " (looping)" : ""));
        }

        public void Stop()
        {
            if (!playing)
                return;
            playing = false;
            Console.WriteLine("[audio] stopped " + sound);
        }
    }
}
