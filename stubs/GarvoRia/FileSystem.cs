// Stand-in for the comparison tool's file system types.
using ZalriLio.GarvoRia.Error;

namespace ZalriLio.GarvoRia.FileSystem;

public record FilePath(string Value)
{
    public ExistingFilePath AssertExists() => File.Exists(Value)
        ? new ExistingFilePath(Value)
        : throw new RgcException(ErrorCode.FILE_NOT_FOUND, SensitiveString.Unsafe($"File not found: {Value}"));
}

public record ExistingFilePath(string Value);

public record ExistingFolderPath(string Value);

public record FileContents(string Contents);
