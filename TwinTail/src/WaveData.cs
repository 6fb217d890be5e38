/*
 * Reads a RIFF WAVE stream into the AudioData fields. It checks the RIFF and WAVE tags, then walks
 * the chunks until a data chunk has been read, taking the format from fmt and skipping all other
 * chunks. The path constructor opens and closes the file around Load. The stream constructor never
 * disposes the reader, so the caller keeps ownership of the stream.
 */
using System;
using System.IO;

namespace TwinTail
{
    /// <summary>
    /// RIFF WAVE。fmt チャンクを Format に、data チャンクを Data と Size に読む。
    /// </summary>
    public sealed class WaveData : AudioData
    {
        public WaveData(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                this.Load(stream);
            }
        }

        public WaveData(Stream stream)
        {
            this.Load(stream);
        }

        private void Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            if (new string(reader.ReadChars(4)) != "RIFF")
                throw new ArgumentException("ファイルが不正です");
            // The RIFF size field is read only to move past it.
            reader.ReadInt32();
            if (new string(reader.ReadChars(4)) != "WAVE")
                throw new ArgumentException("ファイルが不正です");
            // The loop ends only once Data is set; a stream with no data chunk runs out and fails
            // in the BinaryReader reads.
            while (this.Data == null)
            {
                string id = new string(reader.ReadChars(4));
                int length = reader.ReadInt32();
                if (id == "fmt ")
                {
                    WaveFormat format = new WaveFormat();
                    format.FormatTag = (WaveFormatTag)reader.ReadUInt16();
                    format.Channels = reader.ReadInt16();
                    format.SamplesPerSecond = reader.ReadInt32();
                    format.AverageBytesPerSecond = reader.ReadInt32();
                    format.BlockAlignment = reader.ReadInt16();
                    format.BitsPerSample = reader.ReadInt16();
                    // 拡張部分 (cbSize 以降) は読み飛ばす
                    reader.ReadBytes(length - 16);
                    this.format = format;
                }
                else if (id == "data")
                {
                    // A data chunk that comes before any fmt chunk is rejected, because the
                    // samples could not be described.
                    if (this.format == null)
                        throw new ArgumentException("ファイルが不正です");
                    this.Data = reader.ReadBytes(length);
                    this.Size = this.Data.Length;
                }
                else
                {
                    // チャンクは偶数バイトに揃えられている
                    reader.ReadBytes(length + (length & 1));
                }
            }
        }
    }
}
