/*
 * Spins a loading indicator while it is enabled: enabling shrinks it to 0.3 scale and schedules a
 * turn about the z axis every 0.01 seconds, which stops on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotationForLoading : MonoBehaviour
{
    bool flag = false;
    public Text loadingText;
    int index = 0;
    public float speed = 100;
    private string dotText = ".";
    private int totalDots = 3;
    private void OnEnable()
    {
        transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        InvokeRepeating("RotateGameObject", 0, 0.01f);
    }
    private void OnDisable()
    {
        CancelInvoke("RotateGameObject");
    }
    void RotateGameObject()
    {
        transform.Rotate(new Vector3(0, 0, -2) * Time.deltaTime * speed);
    }
}
