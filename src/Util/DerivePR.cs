/*
 * Deterministic picks driven by a seed. The MD5 hex digest of the seed is computed once, and its
 * first seven hex digits give the number behind every draw, so the same seed always gives the same
 * results. Table picks one row by percent weights. TableMulti expands rows into a weighted pool
 * and draws n entries. TableMultiUniq draws n distinct rows. The static helpers build a fresh
 * instance per call.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using Util;

namespace Util
{
public class DerivePR<T> where T : PercentRow
{
    string sMd5;

    public DerivePR(string sSeed)
    {
        sMd5 =CalcMd5(sSeed);
    }
    public static T Table(string sSeed, T[] aRow)
    {
        var o =new DerivePR<T>(sSeed);
        return o.Table(aRow);
    }
    public static int Derive(string sSeed, int min, int max)
    {
        var o =new DerivePR<T>(sSeed);
        return o.Derive(min, max);
    }

    public static List<T> TableMulti(string sSeed, T[] aRow, int n)
    {
        var o =new DerivePR<T>(sSeed);
        return o.TableMulti(aRow, n);
    }
    public static List<T> TableMultiUniq(string sSeed, T[] aRow, int n)
    {
        var o =new DerivePR<T>(sSeed);
        return o.TableMultiUniq(aRow, n);
    }

    // ------------------------
    // aRowは、indexにpercent合計100%になる用に定義されている必要があります。

    public T Table(T[] aRow)
    {
        int n  =Derive(0, 99);
        int sum =0;
        for(int i=0; i<aRow.Length; i++)
        {
            // With percents 30, 50 and 20 and n of 45, row 0 covers 0 to 29 and row 1 covers 30 to
            // 79, so row 1 is returned. If n falls past every row, row 0 is returned.
            if(sum <= n && n < sum+aRow[i].percent) return aRow[i];
            sum+=aRow[i].percent;
        }

        return aRow[0];
    }

    public int Derive(int min, int max)
    {
        // Seven hex digits never exceed 0x0FFFFFFF, so the value fits an int. A prefix of 0000100
        // is 256, and Derive(0, 99) then returns 56. Equal bounds always give the same answer for
        // one seed.
        int n =Convert.ToInt32(sMd5.Substring(0, 7), 16);
        return n%(max-min+1)+min;
    }

    public List<T> TableMulti(T[] aRow, int n)
    {
        // ----
        // build rank
        var aList =new List<T>();
        for(int i=0; i<aRow.Length; i++)
        {
            for(int j=0; j<aRow[i].percent; j++)
            {
                // Each row fills as many pool slots as its percent, so a row of 30 occupies 30
                // slots.
                aList.Add(aRow[i]);
            }
        }

        // ----
        // pick
        var aResult =new List<T>();
        for(int i=0; i<n; i++)
        {
            int index =Derive(0, aList.Count-1);
            aResult.Add(aList[index]);
            // Removing the drawn slot shrinks the pool, so the same base number lands on a new
            // index next time. A row can still repeat through its other slots.
            aList.RemoveAt(index);
        }
        return aResult;
    }

    public List<T> TableMultiUniq(T[] aRow, int n)
    {
        // ----
        // build rank
        var aList =new List<T>(aRow);

        var tResult =new List<T>();
        for(int i=0; i<n; i++)
        {
            var t =TableMulti(aList.ToArray(), 1);
            // Removing the picked row from aList keeps every result distinct.
            aList.Remove(t[0]);
            tResult.Add(t[0]);
        }

        return tResult;
    }

    // ------------------------
    string CalcMd5(string srcStr)
    {
        MD5 md5 =MD5.Create();
        byte[] bytSrc =Encoding.UTF8.GetBytes(srcStr);
        byte[] bytDst =md5.ComputeHash(bytSrc);

        StringBuilder strDst =new StringBuilder();
        foreach(byte bt in bytDst) {
            strDst.Append(bt.ToString("x2"));
        }
        return strDst.ToString();
    }
}
}
