/*
 * Flies the object toward random points 20 units from the world origin, moving the transform
 * directly each frame while passing the same heading to the animal input.
 */
using UnityEngine;

public class DragonMover : MonoBehaviour
{
    public Vector3 Target;
    [SerializeField]
    public float speed = 1f;
    public MalbersAnimations.iMalbersInputs animal { get; private set; }


    void Start()
    {

        animal = GetComponent<MalbersAnimations.iMalbersInputs>();
        animal.Fly = true;
        GenerateTarget();
    }

    void GenerateTarget()
    {
        Target = Random.onUnitSphere * 20;

    }



    void Update()
    {
        Vector3 direction = (Target - transform.position);
        // Within 1 unit a new target is picked, but this frame still moves along the old
        // direction.
        if ((Target - transform.position).magnitude < 1)
        {
            Debug.Log("We're here.");
            GenerateTarget();

        }
        direction.Normalize();
        animal.Move(direction.normalized, true);
        transform.position += direction * speed * Time.deltaTime;

    }


}
