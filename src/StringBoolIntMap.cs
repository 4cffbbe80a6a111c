/*
 * Serializable holder of a list of string keys and a list of bool values.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class StringBoolIntMap
{
    public List<string> keys = new List<string>();
    public List<bool> values = new List<bool>();
}
