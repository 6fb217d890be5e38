/*
 * A managed source voice. It keeps the voice's format, its frequency ratio, a playing flag and a
 * pointer to the native source voice. Disposal follows the usual disposing/finalizer split. Each
 * branch runs its own cleanup step and then, in a finally block, the base Voice disposal with the
 * same flag.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace TwinTail
{
    public partial class SourceVoice : Voice
    {
        #region Field
        private float frequencyRatio;
        private WaveFormat format;
        private bool isPlaying;
        #endregion

        #region Property
        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }
            protected set
            {
                this.isPlaying = value;
            }
        }

        public float FrequencyRatio
        {
            get
            {
                return this.frequencyRatio;
            }
        }
        #endregion

        /// <summary>
        /// Returns the stored object itself, so changes made by the caller affect this voice's
        /// format.
        /// </summary>
        public WaveFormat GetFormat()
        {
            return this.format;
        }
        
        internal unsafe IXAudio2SourceVoice* voice;

        private void SourceVoice_Dispose()
        {
            this.Dispose();
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                try
                {
                    // Calls the public parameterless Dispose, even on the finalizer path.
                    this.SourceVoice_Dispose();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
            else
            {
                try
                {
                    // Releases the native voice before the base class tears down.
                    this.ReleaseVoice();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
        }
    }
}
