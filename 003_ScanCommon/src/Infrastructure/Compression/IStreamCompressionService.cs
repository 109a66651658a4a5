namespace Taltatec.Vanguard.Infrastructure.Compression
{
    /// <summary>
    /// Compresses data for transfer.
    /// </summary>
    public interface IStreamCompressionService
    {
        byte[] Compress(byte[] data);
    }
}
