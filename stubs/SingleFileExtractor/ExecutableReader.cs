// Stands in for ExecutableReader of the NuGet package SingleFileExtractor.Core (not served here):
// the members BRITELIX.ControlService calls, reading a .NET single-file bundle (apphost + embedded files) for real.
using System.IO.Compression;
using System.Text;

namespace SingleFileExtractor.Core;

public class ExecutableReader : IDisposable
{
    // SHA-256 of ".net core bundle", placed by the SDK right after the 8-byte offset of the bundle header
    private static readonly byte[] BundleSignature =
    [
        0x8b, 0x12, 0x02, 0xb9, 0x6a, 0x61, 0x20, 0x38, 0x72, 0x7b, 0x93, 0x02, 0x14, 0xd7, 0xa0, 0x32,
        0x13, 0xf5, 0xb9, 0xe6, 0xef, 0xae, 0x33, 0x18, 0xee, 0x3b, 0x2d, 0xce, 0x24, 0xb3, 0x6a, 0xae
    ];

    private readonly FileStream _stream;
    private readonly List<(string RelativePath, long Offset, long Size, long CompressedSize)> _files = [];

    public ExecutableReader(string path)
    {
        _stream = File.OpenRead(path);
        var headerOffset = FindHeaderOffset();
        if (headerOffset > 0 && headerOffset < _stream.Length)
        {
            ReadManifest(headerOffset);
            IsSingleFile = true;
        }
    }

    public bool IsSingleFile { get; }

    public async Task ExtractToDirectoryAsync(string directory)
    {
        foreach (var (relativePath, offset, size, compressedSize) in _files)
        {
            var target = Path.GetFullPath(Path.Combine(directory, relativePath));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            _stream.Position = offset;
            var bytes = new byte[compressedSize > 0 ? compressedSize : size];
            await _stream.ReadExactlyAsync(bytes);
            using var entry = new MemoryStream(bytes);
            await using var output = File.Create(target);
            if (compressedSize > 0)
            {
                await using var inflate = new DeflateStream(entry, CompressionMode.Decompress);
                await inflate.CopyToAsync(output);
            }
            else
            {
                await entry.CopyToAsync(output);
            }
        }
    }

    private long FindHeaderOffset()
    {
        var bytes = new byte[_stream.Length];
        _stream.ReadExactly(bytes);
        var at = bytes.AsSpan().IndexOf(BundleSignature);
        return at >= 8 ? BitConverter.ToInt64(bytes, at - 8) : 0;
    }

    private void ReadManifest(long headerOffset)
    {
        _stream.Position = headerOffset;
        using var reader = new BinaryReader(_stream, Encoding.UTF8, leaveOpen: true);
        var majorVersion = reader.ReadUInt32();
        reader.ReadUInt32(); // minor version
        var fileCount = reader.ReadInt32();
        reader.ReadString(); // bundle id
        if (majorVersion >= 2)
        {
            reader.ReadBytes(8 * 4 + 8); // deps.json and runtimeconfig.json locations, flags
        }
        for (var i = 0; i < fileCount; i++)
        {
            var offset = reader.ReadInt64();
            var size = reader.ReadInt64();
            var compressedSize = majorVersion >= 6 ? reader.ReadInt64() : 0;
            reader.ReadByte(); // file type
            _files.Add((reader.ReadString(), offset, size, compressedSize));
        }
    }

    public void Dispose() => _stream.Dispose();
}
