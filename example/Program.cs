/*
 * Builds a 2x2 texture from a pinned texel array, renders it at 4x4 through its GpuImageSource
 * view, copies the image into a second pinned array and prints it row by row in hex, then prints
 * the image size, swap format, row pitch and device result. Properties are set before data and
 * data before rendering, and both arrays stay pinned until after the texture is disposed.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.PIX;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // A 2x2 texture of RGBA texels, red, green, blue and white, pinned while the renderer reads it.
            uint[] texels = { 0xFF0000FF, 0xFF00FF00, 0xFFFF0000, 0xFFFFFFFF };
            uint[] pixels = new uint[4 * 4];
            GCHandle texelHandle = GCHandle.Alloc(texels, GCHandleType.Pinned);
            GCHandle pixelHandle = GCHandle.Alloc(pixels, GCHandleType.Pinned);

            HDRTexture texture = new HDRTexture();
            // The eighth argument, the tile count, is zero, so the whole 2x2 texture is one tile
            // placed at tile 0,0 below.
            texture.SetTextureProperties(2, 2, 28, 0, 1, 0, 1, 0, 0, 0, 0, 0);
            texture.SetTextureData(texelHandle.AddrOfPinnedObject(), 0, 0, 0);
            Console.WriteLine("IsReadyToRender: " + texture.IsReadyToRender);

            // Rendered at twice its size, each texel fills a 2x2 block.
            GpuImageSource source = texture;
            source.Render(4, 4);
            // Copies into a 4x4 buffer, four bytes a pixel, the size of one uint.
            source.Swap(pixelHandle.AddrOfPinnedObject(), 4, 4, 4);
            for (int y = 0; y < 4; y++)
            {
                // The range picks row y, so the first two lines read FF0000FF FF0000FF FF00FF00
                // FF00FF00.
                Console.WriteLine(string.Join(" ", Array.ConvertAll(pixels[(y * 4)..(y * 4 + 4)], pixel => pixel.ToString("X8"))));
            }

            Console.WriteLine("Width: " + source.GetWidth() + ", Height: " + source.GetHeight());
            Console.WriteLine("Swap format: " + texture.GetSwapFormat() + ", row pitch: " + texture.GetSwapBufferRowPitch());
            int hr = texture.GetDevice(out IntPtr device);
            Console.WriteLine("GetDevice: " + hr + ", device " + (device != IntPtr.Zero ? "set" : "none"));

            texture.Dispose();
            // The handles are freed only after Dispose, because until then the texture holds the
            // texel address.
            texelHandle.Free();
            pixelHandle.Free();
        }
    }
}
