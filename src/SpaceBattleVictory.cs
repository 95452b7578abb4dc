/*
 * Watches the teams' spawners. Once exactly one team still has ships left, it grows that team's
 * victory panel from its start scale to its end scale over its transition time. _victoryShown
 * stops the check after the first win, so the animation starts only once.
 */
using System.Collections;
using UnityEngine;

public class SpaceBattleVictory : MonoBehaviour
{
    [System.Serializable]
    class SpaceBattleTeam
    {
        public ShipSpawnerBehaviour Spawner;
        public GameObject VictoryPanel;
        public float StartScale;
        public float EndScale;
        public float TransitionTime;
    }

    [SerializeField] private SpaceBattleTeam[] _teams;

    private bool _victoryShown;

    // Use this for initialization
    private void Start ()
    {
		
	}
	
	// Update is called once per frame
	private void Update ()
    {
        if (_victoryShown) return;

        var winningTeam = DetermineWinningTeam();

        if (winningTeam != null)
        {
            _victoryShown = true;
            StartCoroutine(DisplayVictory(winningTeam));
        }
	}

    /// <summary>
    /// Returns the only team whose spawner has ShipCount above zero. A second live team, or none at
    /// all, gives null, so a draw shows no panel.
    /// </summary>
    private SpaceBattleTeam DetermineWinningTeam()
    {
        var alive = false;
        SpaceBattleTeam team = null;
        foreach (var battleTeam in _teams)
        {
            if (battleTeam.Spawner.ShipCount <= 0) continue;
            if (alive)
            {
                return null;
            }
            else
            {
                team = battleTeam;
                alive = true;
            }
        }
        return team;
    }

    private IEnumerator DisplayVictory(SpaceBattleTeam team)
    {
        var curTime = 0.0f;

        // set to initial scale
        team.VictoryPanel.transform.localScale = new Vector3(team.StartScale, team.StartScale, team.StartScale);
        team.VictoryPanel.SetActive(true);
        while (curTime < team.TransitionTime)
        {
            // Example: StartScale 0, EndScale 1 and TransitionTime 2 give a scale of 0.25 at 0.5
            // s.
            var curScale = Mathf.Lerp(team.StartScale, team.EndScale, curTime / team.TransitionTime);
            team.VictoryPanel.transform.localScale = new Vector3(curScale, curScale, curScale);
            yield return null;
            curTime += Time.deltaTime;
        }
        // The loop ends before the ratio reaches 1, so the end scale is set exactly here. A
        // TransitionTime of 0 or less jumps straight to it.
        team.VictoryPanel.transform.localScale = new Vector3(team.EndScale, team.EndScale, team.EndScale);
    }
}
