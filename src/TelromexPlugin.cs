/*
 * Exposes to Lua a set of strings produced by a native library. Each private extern returns a
 * pointer to a null-terminated byte string. A matching public static method, named with an extra
 * leading "m", copies that string into a managed string. None of the wrappers takes arguments or
 * stores results, so no state is shared and they can be called in any order. One entry point is
 * public and returns its raw pointer without any conversion.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using XLua;

/// <summary>
/// The attribute lets xLua expose this class to Lua scripts. Only the public members are reachable
/// from scripts: the string wrappers and the single public raw-pointer import. The private externs
/// can be reached only through their wrappers.
/// </summary>
[LuaCallCSharp(XLua.GenFlag.No)]
public class TelromexPlugin
{
    /// <summary>
    /// The library name has no prefix or extension, so the runtime applies the platform's usual
    /// naming when it loads it. The library is loaded on the first call into any extern. A missing
    /// library or symbol therefore surfaces at that first call, as a DllNotFoundException or
    /// EntryPointNotFoundException, not at startup.
    /// </summary>
    const string PLUGIN_NAME = "unityplugin";
    /// <summary>
    /// Every import takes no arguments and returns a pointer owned by the native side. Nothing in
    /// this class frees it, so the native library must keep the buffer valid at least until the
    /// wrapper has copied it.
    /// </summary>
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sa();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saa();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saacc();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saacca();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saaccosp();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saaccosps();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saadi();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saage();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saahb();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saapc();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saas();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saasb();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saasba();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sacr();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sagsi();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sagui();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saggaid();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sagupdt();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sagbai();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sagbdm();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sagvcfr();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sant();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saoe();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saogic();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saogig();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saogip();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saogp();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saogpfal();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saogpfl();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saogpsl();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saogr();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saur();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saurf();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saurfat();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saurfc();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saurr();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saursp();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr saurst();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sauraf();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sc();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr scg();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr scs();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sn();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sncln();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr snolnr();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr snsln();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr sp();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr spir();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr spiss();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr spqp();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr spqph();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr spqsds();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr spsb();
    [DllImport(PLUGIN_NAME)]
    static extern System.IntPtr spc();
    /// <summary>
    /// Unlike the other imports, this one is public and has no string wrapper. Lua callers receive
    /// the raw IntPtr and must convert it or pass it on themselves.
    /// </summary>
    [DllImport(PLUGIN_NAME)]
    public static extern System.IntPtr greadf();
    /// <summary>
    /// Every wrapper has the same shape: call the extern, then convert its result. The pairing of
    /// "m" plus the extern's name is kept only by convention. A wrapper that called the wrong
    /// extern would still compile and would quietly return another value.
    /// </summary>
    public static string msa()
    {
        // PtrToStringAnsi reads bytes up to the first zero byte and builds a new managed string,
        // so later changes to the native buffer don't affect the result. A zero pointer yields
        // null, which Lua receives as nil. The ANSI conversion is done by the runtime and can
        // differ by platform, so non-ASCII bytes depend on how the native side encodes them.
        return Marshal.PtrToStringAnsi(sa());
    }
    public static string msaa()
    {
        return Marshal.PtrToStringAnsi(saa());
    }
    public static string msaacc()
    {
        return Marshal.PtrToStringAnsi(saacc());
    }
    public static string msaacca()
    {
        return Marshal.PtrToStringAnsi(saacca());
    }
    public static string msaaccosp()
    {
        return Marshal.PtrToStringAnsi(saaccosp());
    }
    public static string msaaccosps()
    {
        return Marshal.PtrToStringAnsi(saaccosps());
    }
    public static string msaadi()
    {
        return Marshal.PtrToStringAnsi(saadi());
    }
    public static string msaage()
    {
        return Marshal.PtrToStringAnsi(saage());
    }
    public static string msaahb()
    {
        return Marshal.PtrToStringAnsi(saahb());
    }
    public static string msaapc()
    {
        return Marshal.PtrToStringAnsi(saapc());
    }
    public static string msaas()
    {
        return Marshal.PtrToStringAnsi(saas());
    }
    public static string msaasb()
    {
        return Marshal.PtrToStringAnsi(saasb());
    }
    public static string msaasba()
    {
        return Marshal.PtrToStringAnsi(saasba());
    }
    public static string msacr()
    {
        return Marshal.PtrToStringAnsi(sacr());
    }
    public static string msagsi()
    {
        return Marshal.PtrToStringAnsi(sagsi());
    }
    public static string msagui()
    {
        return Marshal.PtrToStringAnsi(sagui());
    }
    public static string msaggaid()
    {
        return Marshal.PtrToStringAnsi(saggaid());
    }
    public static string msagupdt()
    {
        return Marshal.PtrToStringAnsi(sagupdt());
    }
    public static string msagbai()
    {
        return Marshal.PtrToStringAnsi(sagbai());
    }
    public static string msagbdm()
    {
        return Marshal.PtrToStringAnsi(sagbdm());
    }
    public static string msagvcfr()
    {
        return Marshal.PtrToStringAnsi(sagvcfr());
    }
    public static string msant()
    {
        return Marshal.PtrToStringAnsi(sant());
    }
    public static string msaoe()
    {
        return Marshal.PtrToStringAnsi(saoe());
    }
    public static string msaogic()
    {
        return Marshal.PtrToStringAnsi(saogic());
    }
    public static string msaogig()
    {
        return Marshal.PtrToStringAnsi(saogig());
    }
    public static string msaogip()
    {
        return Marshal.PtrToStringAnsi(saogip());
    }
    public static string msaogp()
    {
        return Marshal.PtrToStringAnsi(saogp());
    }
    public static string msaogpfal()
    {
        return Marshal.PtrToStringAnsi(saogpfal());
    }
    public static string msaogpfl()
    {
        return Marshal.PtrToStringAnsi(saogpfl());
    }
    public static string msaogpsl()
    {
        return Marshal.PtrToStringAnsi(saogpsl());
    }
    public static string msaogr()
    {
        return Marshal.PtrToStringAnsi(saogr());
    }
    /// <summary>
    /// Nothing is cached: each call to a wrapper calls the native function again. Any cost of the
    /// native call, or any change in what it returns, is seen on every read.
    /// </summary>
    public static string msaur()
    {
        return Marshal.PtrToStringAnsi(saur());
    }
    public static string msaurf()
    {
        return Marshal.PtrToStringAnsi(saurf());
    }
    public static string msaurfat()
    {
        return Marshal.PtrToStringAnsi(saurfat());
    }
    public static string msaurfc()
    {
        return Marshal.PtrToStringAnsi(saurfc());
    }
    public static string msaurr()
    {
        return Marshal.PtrToStringAnsi(saurr());
    }
    public static string msaursp()
    {
        return Marshal.PtrToStringAnsi(saursp());
    }
    public static string msaurst()
    {
        return Marshal.PtrToStringAnsi(saurst());
    }
    public static string msauraf()
    {
        return Marshal.PtrToStringAnsi(sauraf());
    }
    public static string msc()
    {
        return Marshal.PtrToStringAnsi(sc());
    }
    public static string mscg()
    {
        return Marshal.PtrToStringAnsi(scg());
    }
    public static string mscs()
    {
        return Marshal.PtrToStringAnsi(scs());
    }
    /// <summary>
    /// This class keeps no state between wrappers. Any link between the values of different
    /// wrappers comes from the native library alone.
    /// </summary>
    public static string msn()
    {
        return Marshal.PtrToStringAnsi(sn());
    }
    public static string msncln()
    {
        return Marshal.PtrToStringAnsi(sncln());
    }
    public static string msnolnr()
    {
        return Marshal.PtrToStringAnsi(snolnr());
    }
    public static string msnsln()
    {
        return Marshal.PtrToStringAnsi(snsln());
    }
    public static string msp()
    {
        return Marshal.PtrToStringAnsi(sp());
    }
    public static string mspir()
    {
        return Marshal.PtrToStringAnsi(spir());
    }
    public static string mspiss()
    {
        return Marshal.PtrToStringAnsi(spiss());
    }
    public static string mspqp()
    {
        return Marshal.PtrToStringAnsi(spqp());
    }
    public static string mspqph()
    {
        return Marshal.PtrToStringAnsi(spqph());
    }
    public static string mspqsds()
    {
        return Marshal.PtrToStringAnsi(spqsds());
    }
    public static string mspsb()
    {
        return Marshal.PtrToStringAnsi(spsb());
    }
    public static string mspc()
    {
        // Adding an entry point takes three steps. First, declare a private extern whose name
        // matches the exported symbol exactly. Second, add a wrapper in this same pattern. Third,
        // regenerate xLua's bindings if they are generated for this type, so Lua can see the new
        // method.
        return Marshal.PtrToStringAnsi(spc());
    }


}
