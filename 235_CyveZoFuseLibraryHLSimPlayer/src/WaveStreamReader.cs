using System;
using System.IO;

namespace CyveZo.Fuse.Library.HLSimPlayer;

/// <summary>
/// Reads the PCM samples of a RIFF/WAVE file for the hearing-loss simulator: its format from the
/// "fmt " chunk, and the "data" chunk as 16-bit samples. Length and Seek count bytes of the data.
/// </summary>
public class WaveStreamReader : IDisposable
{
    private readonly FileStream _Stream;
    private readonly BinaryReader _Reader;
    private readonly long _DataStart;

    public short Channels { get; private set; }

    public int SamplingFrequency { get; private set; }

    public short BitsPerSample { get; private set; }

    public long Length { get; private set; }

    public WaveStreamReader(string fileName)
    {
        _Stream = File.OpenRead(fileName);
        _Reader = new BinaryReader(_Stream);
        if (new string(_Reader.ReadChars(4)) != "RIFF" || _Reader.ReadInt32() < 0 || new string(_Reader.ReadChars(4)) != "WAVE")
        {
            Close();
            throw new InvalidDataException($"{fileName} is not a WAVE file.");
        }

        while (_Stream.Position + 8 <= _Stream.Length)
        {
            var chunk = new string(_Reader.ReadChars(4));
            var size = _Reader.ReadInt32();
            if (chunk == "fmt ")
            {
                _Reader.ReadInt16();
                Channels = _Reader.ReadInt16();
                SamplingFrequency = _Reader.ReadInt32();
                _Reader.ReadInt32();
                _Reader.ReadInt16();
                BitsPerSample = _Reader.ReadInt16();
                _Stream.Seek(size - 16 + (size & 1), SeekOrigin.Current);
            }
            else if (chunk == "data")
            {
                _DataStart = _Stream.Position;
                Length = Math.Min(size, _Stream.Length - _DataStart);
                return;
            }
            else
            {
                _Stream.Seek(size + (size & 1), SeekOrigin.Current);
            }
        }

        Close();
        throw new InvalidDataException($"{fileName} holds no wave data.");
    }

    public long Seek(long offset, SeekOrigin origin)
    {
        var position = origin switch
        {
            SeekOrigin.Begin => _DataStart + offset,
            SeekOrigin.Current => _Stream.Position + offset,
            _ => _DataStart + Length + offset
        };
        return _Stream.Seek(Math.Clamp(position, _DataStart, _DataStart + Length), SeekOrigin.Begin) - _DataStart;
    }

    /// <summary>
    /// Reads up to count samples into buffer and returns how many were read.
    /// </summary>
    public int Read(short[] buffer, int count)
    {
        var available = (int)Math.Min(count, (_DataStart + Length - _Stream.Position) / 2);
        for (var i = 0; i < available; i++)
        {
            buffer[i] = _Reader.ReadInt16();
        }
        return available;
    }

    public void Close()
    {
        _Reader.Dispose();
    }

    public void Dispose()
    {
        Close();
    }
}
