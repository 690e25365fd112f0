using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace lansaTor.Common.Utils;

/// <summary>
/// 原生内存与托管对象之间的复制。
/// </summary>
public static class ObjectTools
{
    public static byte[] IntPtrToByteArray(this IntPtr ptr, int length)
    {
        var bytes = new byte[length];
        Marshal.Copy(ptr, bytes, 0, length);
        return bytes;
    }

    /// <summary>
    /// 复制到已有数组 dest 的开头，length 不能超过 dest 的长度。
    /// </summary>
    public static void IntPtrToByteArray(this IntPtr ptr, int length, byte[] dest)
    {
        Marshal.Copy(ptr, dest, 0, length);
    }

    /// <summary>
    /// 读取原生结构体数组中的 count 个元素。
    /// </summary>
    public static List<T> IntPtrToStructureList<T>(this IntPtr ptr, int count)
    {
        var size = Marshal.SizeOf<T>();
        var list = new List<T>(count);
        for (int i = 0; i < count; i++)
        {
            list.Add(Marshal.PtrToStructure<T>(IntPtr.Add(ptr, i * size)));
        }

        return list;
    }

    /// <summary>
    /// BGRA 像素（每行 width * 4 字节）转为已冻结的 BitmapSource，可跨线程使用。
    /// </summary>
    public static BitmapSource ByteArrayToBitmapSource(byte[] bgra, int width, int height)
    {
        var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, bgra, width * 4);
        bitmap.Freeze();
        return bitmap;
    }
}
