/*
 * A string-to-string Dictionary that Unity can serialize. Before serialization its pairs are
 * copied into parallel key and value lists. After deserialization those lists rebuild h and are
 * then cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Util
{
[Serializable]
public class DictionaryS : ISerializationCallbackReceiver
{
    [NonSerialized]
    public Dictionary<string, string> h;
    [SerializeField]
    public List<string> _keyList;
    [SerializeField]
    public List<string> _valueList;
    public DictionaryS()
    {
        h =new Dictionary<string, string>();
        _keyList   =new List<string>();
        _valueList =new List<string>();
    }
    public void OnBeforeSerialize()
    {
        _keyList.Clear();
        _valueList.Clear();

        foreach(var pair in h) {
            _keyList.Add(pair.Key);
            _valueList.Add(pair.Value);
        }
    }
    public void OnAfterDeserialize()
    {
        h.Clear();

        for(int i=0; i<_keyList.Count; i++) {
            // Keys and values are matched by position; a repeated key keeps the later value
            // instead of throwing.
            h[_keyList[i]] =_valueList[i];
        }

        _keyList.Clear();
        _valueList.Clear();
    }
}
}
