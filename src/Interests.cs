/*
 * Holds a list of Interest values in a class marked Serializable, so its public list can pass
 * through Unity's serializer. It can start empty, wrap a given list, or be filled with a fixed
 * catalogue of interests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Interests
{
    /// <summary>
    /// The initializer gives an empty list. The list constructor replaces it, so passing null
    /// leaves myInterests null, and AddCatalogue would then throw NullReferenceException.
    /// </summary>
    public List<Interest> myInterests = new List<Interest>();

    public Interests() { }

    public Interests(List<Interest> list)
    {
        // Stores the caller's list itself, not a copy. Later changes through either reference show
        // up in both.
        myInterests = list;
    }

    /// <summary>
    /// Appends 52 entries with ids 1 to 52 in order and never clears or checks for duplicates. On
    /// an empty list each id equals its index plus one. Calling it twice gives 104 entries with
    /// every id repeated.
    /// </summary>
    public void AddCatalogue()
    {
        myInterests.Add(new Interest(1, "Arts and Crafts"));
        myInterests.Add(new Interest(2, "Babies"));
        myInterests.Add(new Interest(3, "Baking"));
        myInterests.Add(new Interest(4, "Biking"));
        myInterests.Add(new Interest(5, "Basketball"));
        myInterests.Add(new Interest(6, "Biking (Road)"));
        myInterests.Add(new Interest(7, "Biking (Mountain) "));
        myInterests.Add(new Interest(8, "Cars"));
        myInterests.Add(new Interest(9, "Climbing"));
        myInterests.Add(new Interest(10, "Cooking"));
        myInterests.Add(new Interest(11, "Vegan"));
        myInterests.Add(new Interest(12, "Vacations"));
        myInterests.Add(new Interest(13, "Concerts"));
        myInterests.Add(new Interest(14, "Education"));
        myInterests.Add(new Interest(15, "Electronics"));
        myInterests.Add(new Interest(16, "Fashion-Babies"));
        myInterests.Add(new Interest(17, "Fashion-Boys"));
        myInterests.Add(new Interest(18, "Fashion-Girls"));
        myInterests.Add(new Interest(19, "Fashion-Men"));
        myInterests.Add(new Interest(20, "Fashion-Women"));
        myInterests.Add(new Interest(21, "Fishing"));
        myInterests.Add(new Interest(22, "Fitness"));
        myInterests.Add(new Interest(23, "Flying"));
        myInterests.Add(new Interest(24, "Football"));
        myInterests.Add(new Interest(25, "Gaming"));
        myInterests.Add(new Interest(26, "Golf"));
        myInterests.Add(new Interest(27, "Health"));
        myInterests.Add(new Interest(28, "Hiking"));
        myInterests.Add(new Interest(29, "Hunting"));
        myInterests.Add(new Interest(30, "Kayaking"));
        myInterests.Add(new Interest(31, "Movies"));
        myInterests.Add(new Interest(32, "Music (instruments)"));
        myInterests.Add(new Interest(33, "music (listening)"));
        myInterests.Add(new Interest(34, "Outdoors"));
        myInterests.Add(new Interest(35, "Painting"));
        myInterests.Add(new Interest(36, "Parents"));
        myInterests.Add(new Interest(37, "Pets - Cats"));
        myInterests.Add(new Interest(38, "Pets - Dogs"));
        myInterests.Add(new Interest(39, "Pets - Others"));
        myInterests.Add(new Interest(40, "Piano"));
        myInterests.Add(new Interest(41, "Racing"));
        myInterests.Add(new Interest(42, "Reading"));
        myInterests.Add(new Interest(43, "Running"));
        myInterests.Add(new Interest(44, "Shoes"));
        myInterests.Add(new Interest(45, "Shopping"));
        myInterests.Add(new Interest(46, "Skiing"));
        myInterests.Add(new Interest(47, "Snowboarding"));
        myInterests.Add(new Interest(48, "Soccer"));
        myInterests.Add(new Interest(49, "Sports"));
        myInterests.Add(new Interest(50, "Swimming"));
        myInterests.Add(new Interest(51, "Tennins"));
        myInterests.Add(new Interest(52, "Travel"));
    }
}
