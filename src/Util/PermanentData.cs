using System.IO;
using UnityEngine;

namespace Util
{
/// <summary>
/// A JSON file at a path under Application.persistentDataPath.
/// </summary>
public class PermanentData
{
    string sPath;

    public PermanentData(string path)
    {
        sPath = Path.Combine(Application.persistentDataPath, path);
    }

    public void Write<T>(T o)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(sPath));
        File.WriteAllText(sPath, JsonUtility.ToJson(o));
    }

    /// <summary>
    /// The file's fields are written over those of o.
    /// </summary>
    public void ReadOverwrite<T>(T o)
    {
        JsonUtility.FromJsonOverwrite(File.ReadAllText(sPath), o);
    }

    public bool IsExists()
    {
        return File.Exists(sPath);
    }

    public void Delete()
    {
        File.Delete(sPath);
    }
}
}
