/*
 * Chooses a WaveData or OggData loader for audio, going by the file extension for paths and by the
 * leading header bytes for streams.
 */
using System;
using System.IO;

namespace TwinTail
{
    public class Util
    {
        public static AudioData GetAudioData(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                char[] first = reader.ReadChars(4);
                if (first[0] == 'R' && first[1] == 'I' && first[2] == 'F' && first[3] == 'F')
                {
                    // Skips the four RIFF size bytes and reads the form type, then rewinds all 12
                    // bytes so WaveData sees the data from its start; a RIFF that is not WAVE
                    // falls through to the exception.
                    reader.ReadChars(4);
                    first = reader.ReadChars(4);
                    stream.Seek(-12, SeekOrigin.Current);
                    if (first[0] == 'W' && first[1] == 'A' && first[2] == 'V' && first[3] == 'E')
                    {
                        return new WaveData(stream);
                    }
                }
                else if (first[0] == 'O' && first[1] == 'g')
                {
                    // Moves back over the four bytes just read so OggData starts at the Ogg header.
                    stream.Seek(-4, SeekOrigin.Current);
                    return new OggData(stream);
                }
                throw new ArgumentException("ファイルが不正です");
            }
        }
        public static AudioData GetAudioData(string path)
        {
            string extension = Path.GetExtension(path);
            // The comparison is case-sensitive, so "song.WAV" does not match here and is opened
            // and sniffed by its header instead.
            if (extension.Equals(".wav"))
            {
                return new WaveData(path);
            }
            else if (extension.Equals(".ogg"))
            {
                return new OggData(path);
            }
            else
            {
                return GetAudioData(File.OpenRead(path));
            }
        }
    }
}
