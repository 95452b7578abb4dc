using System;

[System.Serializable]
public class Leaderboard
{
    public string user;
    public int score;
    public string nickname;
    public int count; // Number of Chests or Loot
    public int placement;
}

[System.Serializable]
public class Reward
{
    public int starting_place;
    public int ending_place;
    public int achievement;
    public string reward_description;


    /// <summary>
    /// Copies fields exactly as given; there is no check that starting_place is not after
    /// ending_place.
    /// </summary>
    public void CopyFrom(Reward copy)
    {
        // int -> There is nothing special here, try to copy anyway.
        starting_place = copy.starting_place;
        ending_place = copy.ending_place;
        achievement = copy.achievement;
        reward_description = copy.reward_description;
    }
}
