// Stand-in for the native Direct3D 11 HDR texture renderer, which needs Direct3D 11 and is not
// rebuilt here. It keeps the texture layout and the tiles' data, and draws each pixel of an image
// as the nearest texel, copied as it is. Every texture holds 4 bytes a texel, rows packed, whatever
// its format. Results are HRESULTs.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.PIX
{
    // A texture: the tile's texels at its address.
    internal struct ID3D11Texture2D
    {
    }

    internal unsafe struct HDRTextureNative
    {
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const uint BytesPerPixel = 4;
        private const uint DXGI_FORMAT_R8G8B8A8_UNORM = 28;

        private uint width;
        private uint height;
        private uint tileCount;
        private uint tilesAcross;
        private uint tileWidth;
        private uint tileHeight;
        private ID3D11Texture2D** tiles;
        private uint* image;
        private int imageWidth;
        private int imageHeight;
        private void* device;

        public static HDRTextureNative* @new()
        {
            HDRTextureNative* self = (HDRTextureNative*)Marshal.AllocHGlobal(sizeof(HDRTextureNative));
            *self = default;
            return self;
        }

        public static int SetTextureProperties(HDRTextureNative* self, uint width, uint height, uint dxgiFormat, uint formatx,
            uint sampleCount, int quality, uint visualization, uint numTiles, uint widthInTiles, uint heightInTiles,
            uint widthInTexels, uint heightInTexels)
        {
            bool untiled = numTiles == 0;
            self->width = width;
            self->height = height;
            self->tileCount = untiled ? 1 : numTiles;
            self->tilesAcross = untiled ? 1 : widthInTiles;
            self->tileWidth = untiled ? width : widthInTexels;
            self->tileHeight = untiled ? height : heightInTexels;
            Marshal.FreeHGlobal((IntPtr)self->tiles);
            self->tiles = (ID3D11Texture2D**)Marshal.AllocHGlobal((IntPtr)(self->tileCount * (uint)sizeof(ID3D11Texture2D*)));
            new Span<IntPtr>(self->tiles, (int)self->tileCount).Clear();
            return S_OK;
        }

        public static int SetTextureData(HDRTextureNative* self, ID3D11Texture2D* texture, uint index, uint tileX, uint tileY)
        {
            ulong tile = (ulong)tileY * self->tilesAcross + tileX;
            if (tileX >= self->tilesAcross || tile >= self->tileCount)
            {
                return E_INVALIDARG;
            }
            self->tiles[tile] = texture;
            return S_OK;
        }

        public static bool IsReadyToRender(HDRTextureNative* self)
        {
            if (self->width == 0 || self->height == 0)
            {
                return false;
            }
            for (uint tile = 0; tile < self->tileCount; tile++)
            {
                if (self->tiles[tile] == null)
                {
                    return false;
                }
            }
            return true;
        }

        public static int Render(HDRTextureNative* self, RenderParams* rp, SamplePosition* samplePositions, uint count)
        {
            if (!IsReadyToRender(self) || rp->Width <= 0 || rp->Height <= 0)
            {
                return E_FAIL;
            }
            Marshal.FreeHGlobal((IntPtr)self->image);
            self->image = (uint*)Marshal.AllocHGlobal((IntPtr)((long)rp->Width * rp->Height * BytesPerPixel));
            self->imageWidth = rp->Width;
            self->imageHeight = rp->Height;
            for (int y = 0; y < rp->Height; y++)
            {
                uint texelY = (uint)((long)y * self->height / rp->Height);
                for (int x = 0; x < rp->Width; x++)
                {
                    uint texelX = (uint)((long)x * self->width / rp->Width);
                    uint tileX = texelX / self->tileWidth;
                    ulong tile = (ulong)(texelY / self->tileHeight) * self->tilesAcross + tileX;
                    uint* texels = (uint*)self->tiles[tile];
                    self->image[(long)y * rp->Width + x] =
                        texels[(texelY % self->tileHeight) * self->tileWidth + texelX % self->tileWidth];
                }
            }
            return S_OK;
        }

        public static int GetWidth(HDRTextureNative* self)
        {
            return self->imageWidth;
        }

        public static int GetHeight(HDRTextureNative* self)
        {
            return self->imageHeight;
        }

        public static uint GetBytesPerPixel(HDRTextureNative* self)
        {
            return BytesPerPixel;
        }

        public static uint GetSwapFormat(HDRTextureNative* self)
        {
            return DXGI_FORMAT_R8G8B8A8_UNORM;
        }

        public static uint GetSwapBufferRowPitch(HDRTextureNative* self)
        {
            return (uint)self->imageWidth * BytesPerPixel;
        }

        public static int Swap(HDRTextureNative* self, void* buffer, int pixelWidth, int pixelHeight, int bytesPerPixel)
        {
            if (self->image == null || bytesPerPixel != BytesPerPixel)
            {
                return E_INVALIDARG;
            }
            int rowBytes = Math.Min(pixelWidth, self->imageWidth) * bytesPerPixel;
            for (int y = 0; y < Math.Min(pixelHeight, self->imageHeight); y++)
            {
                Buffer.MemoryCopy(self->image + (long)y * self->imageWidth, (byte*)buffer + (long)y * pixelWidth * bytesPerPixel,
                    rowBytes, rowBytes);
            }
            return S_OK;
        }

        public static void* GetShaderResourceView(HDRTextureNative* self)
        {
            return self->image;
        }

        public static int EnsureDevice(HDRTextureNative* self)
        {
            if (self->device != null)
            {
                return S_FALSE;
            }
            self->device = (void*)Marshal.AllocHGlobal(1);
            return S_OK;
        }

        public static void* GetDevice(HDRTextureNative* self)
        {
            return self->device;
        }

        public static void Cleanup(HDRTextureNative* self)
        {
            Marshal.FreeHGlobal((IntPtr)self->tiles);
            Marshal.FreeHGlobal((IntPtr)self->image);
            Marshal.FreeHGlobal((IntPtr)self->device);
            self->tiles = null;
            self->image = null;
            self->device = null;
        }

        public static void delete(HDRTextureNative* self)
        {
            Marshal.FreeHGlobal((IntPtr)self);
        }
    }
}
