/*
 * Writes, reads and deletes a text file whose path joins a folder and a name with "//". Write
 * creates the file, or truncates or appends to it according to isOverride, and adds one line. Read
 * returns the whole text, or null when the file can't be opened.
 */
using System;
using System.IO;
using UnityEngine;

public class LuaFile 
{
	public static  void Write(string path,string name,string info, bool isOverride)
	{
		//文件流信息
        StreamWriter sw;
        FileInfo t = new FileInfo(path + "//"+ name);
        if (!t.Exists)
        {
            sw = t.CreateText();
        }
        else
        {
            if (isOverride)
                sw = t.CreateText();
            else
                sw = t.AppendText();
        }
        //以行的形式写入信息
        sw.WriteLine(info);
        //关闭流
        sw.Close();
        //销毁流
        sw.Dispose();
	}

	public static string Read(string path,string name)
	{
		//使用流的形式读取
        StreamReader sr =null;
        try
        {
            sr = File.OpenText(path + "//" + name);
        }
        
        catch(Exception)
        {
            // Any open failure, such as a missing file, becomes a null result instead of an
            // exception.
            return null;
        }
        string str = sr.ReadToEnd();
        //关闭流
        sr.Close();
        //销毁流
        sr.Dispose();

		return str;
	}

	public static void Delete(string path, string name)
	{
		File.Delete(path + "//" + name);
	}
}
