// Stand-in for Malbers Animations (MalbersAnimations): the animal-input interface and a plain component that
// implements it by keeping what it was told.
using UnityEngine;

namespace MalbersAnimations
{
    public interface iMalbersInputs
    {
        bool Fly { get; set; }

        void Move(Vector3 move, bool direction = true);
    }

    public class MalbersInput : MonoBehaviour, iMalbersInputs
    {
        public bool Fly { get; set; }

        /// <summary>The last movement asked for.</summary>
        public Vector3 MoveDirection { get; private set; }

        public void Move(Vector3 move, bool direction = true)
        {
            MoveDirection = move;
        }
    }
}
