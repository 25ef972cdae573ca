/*
 * Wraps a native HDR texture renderer through a pointer that the constructor allocates and that
 * this object owns until Destroy frees it. A caller describes the texture with
 * SetTextureProperties, hands over Direct3D 11 textures with SetTextureData, renders at a size
 * with Render, and copies the result into its own buffer with Swap. Each member passes the shared
 * `_native` pointer to a static native function, casting managed ints to uint where needed.
 * Dispose and the finalizer both end in Destroy, which frees the native object.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Microsoft.PIX
{
    public unsafe partial class HDRTexture : IDisposable, GpuImageSource
    {
        // Stores the native HDR Texture renderer.
        private HDRTextureNative* _native;

        public HDRTexture()
        {
            // The native object is created here and is freed only by Destroy, so every other
            // member assumes `_native` still points at it.
            _native = HDRTextureNative.@new();
        }

        /// <summary>
        /// Free the texture resources.
        /// </summary>
        public void ClearTextureData()
        {
            // Resets every property to zero, except the visualization argument, which is 1.
            HDRTextureNative.SetTextureProperties(_native, 0u, 0u, 0u, 0u, 0u, 0, 1u, 0u, 0u, 0u, 0u, 0u);
            // Passes a null texture with index and tile zero, so the renderer is no longer handed
            // a texture through this object.
            HDRTextureNative.SetTextureData(_native, null, 0u, 0u, 0u);
            // Keeps this object reachable until the native calls return; without it the finalizer
            // could run Destroy while the native code is still using the pointer.
            GC.KeepAlive(this);
        }

        public int SetTextureProperties(
            int width,
            int height,
            int dxgiFormat,
            int formatx,
            int sampleCount,
            int quality,
            int visualization,
            int numTiles,
            int widthInTiles,
            int heightInTiles,
            int widthInTexels,
            int heightInTexels)
        {
            // Negative sizes are clamped to 0 before the uint cast; for example, -5 would
            // otherwise become 4294967291. The other arguments are cast unchanged, so a negative
            // value there wraps around.
            width = width >= 0 ? width : 0;
            height = height >= 0 ? height : 0;
            // `quality` is the only argument passed as a signed int; all the others go across as
            // uint.
            int result = HDRTextureNative.SetTextureProperties(_native, (uint)width, (uint)height, (uint)dxgiFormat, (uint)formatx,
                (uint)sampleCount, quality, (uint)visualization, (uint)numTiles, (uint)widthInTiles, (uint)heightInTiles,
                (uint)widthInTexels, (uint)heightInTexels);
            GC.KeepAlive(this);
            return result;
        }

        public int SetTextureData(IntPtr texture, int index, int tileX, int tileY)
        {
            // The IntPtr is reinterpreted directly as an ID3D11Texture2D pointer, so it must refer
            // to such a texture or be zero. The index and tile coordinates are cast to uint.
            int result = HDRTextureNative.SetTextureData(_native, (ID3D11Texture2D*)texture, (uint)index, (uint)tileX, (uint)tileY);
            GC.KeepAlive(this);
            return result;
        }

        public int Render(RenderParams rp)
        {
            // With a null array, the fixed statement below yields a null pointer and the count
            // passed is 0.
            return Render(rp, null);
        }

        public int Render(RenderParams rp, SamplePosition[] samplePositions)
        {
            // Pins the array so the garbage collector cannot move it during the native call; a
            // null or empty array gives a null pointer.
            fixed (SamplePosition* positions = samplePositions)
            {
                // `rp` is a by-value copy, and its address is passed. The count is the array
                // length, or 0 for null.
                int result = HDRTextureNative.Render(_native, &rp, positions, samplePositions != null ? (uint)samplePositions.Length : 0u);
                GC.KeepAlive(this);
                return result;
            }
        }

        public int Render(int width, int height)
        {
            // This is the GpuImageSource entry point; it builds RenderParams from the size alone.
            return Render(new RenderParams { Width = width, Height = height });
        }

        /// <summary>
        /// Get number of bytes per pixel.
        /// </summary>
        public uint GetBytesPerPixel()
        {
            uint result = HDRTextureNative.GetBytesPerPixel(_native);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Get swap chain format.
        /// </summary>
        public int GetSwapFormat()
        {
            // The native return value is cast to int for managed callers.
            int result = (int)HDRTextureNative.GetSwapFormat(_native);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Get swap chain buffer rows pitch.
        /// </summary>
        public uint GetSwapBufferRowPitch()
        {
            uint result = HDRTextureNative.GetSwapBufferRowPitch(_native);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Get device width.
        /// </summary>
        public int GetWidth()
        {
            int result = HDRTextureNative.GetWidth(_native);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Get device height.
        /// </summary>
        public int GetHeight()
        {
            int result = HDRTextureNative.GetHeight(_native);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Fill an image buffer with the rendered image.
        /// </summary>
        public int Swap(IntPtr buffer, int pixelWidth, int pixelHeight, int bytesPerPixel)
        {
            // The buffer pointer and the sizes go to the native side unchanged; no length check is
            // made here.
            int result = HDRTextureNative.Swap(_native, (void*)buffer, pixelWidth, pixelHeight, bytesPerPixel);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Return if the renderer is ready.
        /// </summary>
        public bool IsReadyToRender
        {
            // Marshals the bool as a single byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = HDRTextureNative.IsReadyToRender(_native);
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Retrieve the d3d11 shader resource view for this texture.
        /// </summary>
        public IntPtr GetShaderResourceView()
        {
            // The native view pointer is returned as a raw IntPtr, with no reference counting done
            // here.
            IntPtr result = (IntPtr)HDRTextureNative.GetShaderResourceView(_native);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Retrieve the d3d11 device for this texture.
        /// </summary>
        public int GetDevice(out IntPtr device)
        {
            // `device` is set first, so it is IntPtr.Zero whenever the call fails.
            device = IntPtr.Zero;
            // EnsureDevice must succeed before GetDevice is called; a negative HRESULT is returned
            // as-is.
            int hr = HDRTextureNative.EnsureDevice(_native);
            if (hr < 0)
            {
                GC.KeepAlive(this);
                return hr;
            }
            // Reached only after success, and returns 0 (S_OK).
            device = (IntPtr)HDRTextureNative.GetDevice(_native);
            GC.KeepAlive(this);
            return 0;
        }

        private void MarshalCleanUp()
        {
            Destroy();
        }

        // Destroy the native HDR Texture renderer.
        private void Destroy()
        {
            // Copies the pointer, runs Cleanup before delete, then nulls the field, so a second
            // call from Dispose and the finalizer does nothing.
            HDRTextureNative* toDelete;
            toDelete = _native;
            if (toDelete != null)
            {
                HDRTextureNative.Cleanup(toDelete);
                HDRTextureNative.delete(toDelete);
            }
            _native = null;
        }

        //! Dispose the object, and free the native resources.
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The `disposing` flag is ignored: explicit disposal and finalization both release the
            // native object the same way.
            MarshalCleanUp();
        }

        ~HDRTexture()
        {
            // Finalizer path, used when Dispose was never called.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The native object is already freed, so the finalizer would only repeat Destroy on a
            // null pointer.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
