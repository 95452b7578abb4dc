/*
 * Serializable pair of an integer id and a name, both set by the constructor.
 */
using UnityEngine;


[System.Serializable]
public class Interest
{
    public int id; // integer
    public string name; // string

    public Interest(int _id, string _name)
    {
        id = _id;
        name = _name;
    }
}
