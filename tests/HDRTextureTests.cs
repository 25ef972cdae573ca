/*
 * xUnit tests that drive HDRTexture directly and through its GpuImageSource view: each sets the
 * texture properties, passes texel data from a fixed array, renders, and reads the image back
 * through SwapImage to compare pixel values. The fixed block encloses the using block, so the
 * texels stay pinned until the texture is disposed. Other tests check when the texture is ready,
 * where tiles go, the device handles and disposing twice.
 */
using System;
using Microsoft.PIX;
using Xunit;

namespace Program.Tests
{
    public unsafe class HDRTextureTests
    {
        // Swaps the rendered image of width x height pixels back, one uint a pixel.
        private static uint[] SwapImage(GpuImageSource source, int width, int height)
        {
            uint[] pixels = new uint[width * height];
            fixed (uint* buffer = pixels)
            {
                // The assert sits inside the fixed block so the buffer stays pinned for the whole
                // copy, and a nonzero result fails the test.
                Assert.Equal(0, source.Swap((IntPtr)buffer, width, height, 4));
            }
            return pixels;
        }

        [Fact]
        public void RenderScalesTheTextureUp()
        {
            fixed (uint* texels = new uint[] { 1, 2, 3, 4 })
            using (HDRTexture texture = new HDRTexture())
            {
                texture.SetTextureProperties(2, 2, 28, 0, 1, 0, 1, 0, 0, 0, 0, 0);
                texture.SetTextureData((IntPtr)texels, 0, 0, 0);

                Assert.Equal(0, texture.Render(new RenderParams { Width = 4, Height = 4 }));
                // Pixel x,y takes texel x*2/4, y*2/4, so x of 0 or 1 gives column 0 and x of 2 or
                // 3 gives column 1, which yields rows 1,1,2,2 twice and then 3,3,4,4 twice.
                Assert.Equal(new uint[] { 1, 1, 2, 2, 1, 1, 2, 2, 3, 3, 4, 4, 3, 3, 4, 4 }, SwapImage(texture, 4, 4));
                // The size reported is that of the rendered 4x4 image, not the 2x2 texture.
                Assert.Equal(4, texture.GetWidth());
                Assert.Equal(4, texture.GetHeight());
            }
        }

        [Fact]
        public void TextureSetUpDecidesWhatIsReadyAndWhereTilesGo()
        {
            fixed (uint* texels = new uint[] { 1, 2, 3, 4 })
            using (HDRTexture texture = new HDRTexture())
            {
                // A negative width is expected to leave the texture not ready, even after its data
                // is set.
                texture.SetTextureProperties(-1, 2, 28, 0, 1, 0, 1, 0, 0, 0, 0, 0);
                texture.SetTextureData((IntPtr)texels, 0, 0, 0);
                Assert.False(texture.IsReadyToRender);

                texture.SetTextureProperties(2, 2, 28, 0, 1, 0, 1, 0, 0, 0, 0, 0);
                texture.SetTextureData((IntPtr)texels, 0, 0, 0);
                Assert.True(texture.IsReadyToRender);
                // Clearing the data makes the texture not ready again, though its properties are
                // kept.
                texture.ClearTextureData();
                Assert.False(texture.IsReadyToRender);

                // Two tiles, two across and one down, each 2x1 texels, which together make the 4x1
                // texture.
                texture.SetTextureProperties(4, 1, 28, 0, 1, 0, 1, 2, 2, 1, 2, 1);
                texture.SetTextureData((IntPtr)texels, 0, 0, 0);
                // texels + 2 starts the second tile at the third value and places it at tile 1,0.
                texture.SetTextureData((IntPtr)(texels + 2), 0, 1, 0);
                Assert.Equal(0, texture.Render(new RenderParams { Width = 4, Height = 1 }));
                // Pixels 0 and 1 come from the first tile and pixels 2 and 3 from the second, so
                // the row runs on unbroken.
                Assert.Equal(new uint[] { 1, 2, 3, 4 }, SwapImage(texture, 4, 1));
            }
        }

        [Fact]
        public void Direct3DHandlesAreKept()
        {
            fixed (uint* texels = new uint[] { 1 })
            using (HDRTexture texture = new HDRTexture())
            {
                // A device is given even before any properties are set, and a second call returns
                // the same handle.
                Assert.Equal(0, texture.GetDevice(out IntPtr device));
                Assert.NotEqual(IntPtr.Zero, device);
                Assert.Equal(0, texture.GetDevice(out IntPtr again));
                Assert.Equal(device, again);

                texture.SetTextureProperties(1, 1, 28, 0, 1, 0, 1, 0, 0, 0, 0, 0);
                texture.SetTextureData((IntPtr)texels, 0, 0, 0);
                texture.Render(new RenderParams { Width = 1, Height = 1 });
                // Checked only after a render, with a 1x1 texture drawn at 1x1.
                Assert.NotEqual(IntPtr.Zero, texture.GetShaderResourceView());
            }
        }

        [Fact]
        public void GpuImageSourceRendersTheTexture()
        {
            fixed (uint* texels = new uint[] { 1, 2, 3, 4 })
            using (HDRTexture texture = new HDRTexture())
            {
                texture.SetTextureProperties(2, 2, 28, 0, 1, 0, 1, 0, 0, 0, 0, 0);
                texture.SetTextureData((IntPtr)texels, 0, 0, 0);
                GpuImageSource source = texture;

                // At the texture's own size each pixel maps to its own texel, so the values come
                // back unchanged.
                Assert.Equal(0, source.Render(2, 2));
                Assert.Equal(new uint[] { 1, 2, 3, 4 }, SwapImage(source, 2, 2));
            }
        }

        [Fact]
        public void DisposeTwiceIsHarmless()
        {
            // No properties are set, and the second Dispose is expected not to throw.
            HDRTexture texture = new HDRTexture();
            texture.Dispose();
            texture.Dispose();
        }
    }
}
