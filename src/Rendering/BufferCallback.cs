/*
 * Callback signature: a buffer ID and a DirectSound buffer in, a bool out.
 */
namespace Rendering
{
    public delegate bool BufferCallback(int iBufferID, Microsoft.DirectX.DirectSound.Buffer inBuffer);
}
