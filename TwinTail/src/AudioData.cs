/*
 * Base for loaded audio. It holds the raw sample bytes, their byte count and their format.
 */
namespace TwinTail
{
    public abstract class AudioData
    {
        private int size;
        internal WaveFormat format;
        protected internal byte[] Data;

        /// <summary>
        /// The property hands out and stores clones, so callers can't change the stored format
        /// through it. The internal field is shared directly.
        /// </summary>
        public WaveFormat Format
        {
            get
            {
                return (WaveFormat)format.Clone();
            }
            protected set
            {
                format = (WaveFormat)value.Clone();
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
            protected set
            {
                this.size = value;
            }
        }
    }
}
