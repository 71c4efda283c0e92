/*
 * Wraps the native registry calls exported by coredll so callers can open or create a key under a
 * root handle and read or write integer, boolean, byte and string values. Open and OpenCreate
 * return a wrapper around the native key handle, or null when the native call reports failure, so
 * callers must null-check before using Get or Set. Each Get queries twice, first for the size and
 * then for the data, and leaves the caller's ref value untouched on any failure or type mismatch.
 * The handle is released only in the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

internal class RegistryKey
{
  public const uint HKEY_CURRENT_USER = 0x80000001;
  public const uint HKEY_LOCAL_MACHINE = 0x80000002;

  /// <summary>
  /// These are the only two value types the getters accept and the setters write.
  /// </summary>
  protected const int REG_SZ = 1;
  protected const int REG_DWORD = 4;

  [DllImport("coredll.dll")]
  protected static extern int RegOpenKeyExW (UInt32 handle, String path, int reserved0, int reserved1, ref UInt32 newHandle);

  [DllImport("coredll.dll")]
  protected static extern int RegCreateKeyExW (UInt32 handle, String path, int reserved0, String class_, int reserved1, int reserved2, int reserved3, ref UInt32 phkResult, ref int disposition);

  [DllImport("coredll.dll")]
  protected static extern int RegSetValueExW (UInt32 handle, String path, int reserved0, int type, byte[] data, int length);

  [DllImport("coredll.dll")]
  protected static extern int RegQueryValueExW (UInt32 handle, String path, int reserved0, ref int type, byte[] data, ref int length);

  [DllImport("coredll.dll")]
  protected static extern int RegCloseKey (UInt32 handle);

  /// <summary>
  /// Zero means no open key, and the finalizer skips closing in that case.
  /// </summary>
  protected UInt32 handle = 0;

  protected RegistryKey (UInt32 handle)
  {
    this.handle = handle;
  }

  ~RegistryKey ()
  {
    if (handle != 0)
    {
      RegCloseKey (handle);
    }
  }

  public static RegistryKey Open (UInt32 root, string name)
  {
    UInt32 key = 0;

    // A nonzero return is a native error code, so any failure yields null rather than an
    // exception.
    if (RegOpenKeyExW (root, name, 0, 0, ref key) != 0)
      return null;

    return new RegistryKey (key);
  }

  public static RegistryKey OpenCreate (UInt32 root, string name)
  {
    UInt32 key = 0;
    int disposition = 0;

    // Unlike Open, this creates the key when it is missing, and the disposition telling which case
    // happened is discarded.
    if (RegCreateKeyExW (root, name, 0, null, 0, 0, 0, ref key, ref disposition) != 0)
      return null;

    return new RegistryKey (key);
  }

  public void Get (string name, ref int value)
  {
    int type = 0;
    int length = 0;
    byte[] data = null;

    // Passing a null buffer makes the call report only the type and the required byte count in
    // length, which sizes the buffer for the second call.
    if (RegQueryValueExW (handle, name, 0, ref type, data, ref length) != 0)
      return;

    data = new byte[length];

    if (RegQueryValueExW (handle, name, 0, ref type, data, ref length) != 0)
      return;

    // A value of another type, such as a string, is ignored even though it was read.
    if (type != REG_DWORD)
      return;

    // A DWORD is 4 bytes, so a stored 5 comes back as the int 5.
    value = BitConverter.ToInt32 (data, 0);
  }

  public void Get (string name, ref byte value)
  {
    int type = 0;
    int length = 0;
    byte[] data = null;

    if (RegQueryValueExW (handle, name, 0, ref type, data, ref length) != 0)
      return;

    data = new byte[length];

    if (RegQueryValueExW (handle, name, 0, ref type, data, ref length) != 0)
      return;

    if (type != REG_DWORD)
      return;

    // ToChar reads the first two bytes, and the cast keeps only the low 8 bits of that 16-bit
    // unit.
    value = (byte)BitConverter.ToChar (data, 0);
  }

  public void Get (string name, ref bool value)
  {
    int type = 0;
    int length = 0;
    byte[] data = null;

    if (RegQueryValueExW (handle, name, 0, ref type, data, ref length) != 0)
      return;

    data = new byte[length];

    if (RegQueryValueExW (handle, name, 0, ref type, data, ref length) != 0)
      return;

    if (type != REG_DWORD)
      return;

    // Any nonzero low byte reads as true.
    value = ((byte)BitConverter.ToChar (data, 0)) == 0 ? false : true;
  }

  public void Set (string name, int value)
  {
    byte[] data = System.BitConverter.GetBytes (value);
    // The native return code is not checked, so the caller gets no signal whether the write took
    // effect.
    RegSetValueExW (handle, name, 0, REG_DWORD, data, data.Length);
  }

  public void Set (string name, bool value)
  {
    // Booleans are stored as a 4-byte DWORD of 1 or 0, which the bool getter reads back.
    byte[] data = System.BitConverter.GetBytes (value ? 1 : 0);
    RegSetValueExW (handle, name, 0, REG_DWORD, data, data.Length);
  }


  public void Get (string name, ref string value)
  {
    int type = 0;
    int length = 0;
    byte[] data = null;

    if (RegQueryValueExW (handle, name, 0, ref type, data, ref length) != 0)
      return;

    data = new byte[length];

    if (RegQueryValueExW (handle, name, 0, ref type, data, ref length) != 0)
      return;

    if (type != REG_SZ)
      return;

    // TrimEnd strips the stored terminator and any trailing NUL padding, so "abc" stored in 8
    // bytes yields "abc".
    value = System.Text.Encoding.Unicode.GetString (data, 0, length).TrimEnd ('\0');
  }

  public void Set (string name, string value)
  {
    // UTF-16 uses 2 bytes per character here, so "abc" gives 6.
    int length = System.Text.Encoding.Unicode.GetByteCount (value);
    byte[] data = System.Text.Encoding.Unicode.GetBytes (value);

    RegSetValueExW (handle, name, 0, REG_SZ, data, length);
  }
}
