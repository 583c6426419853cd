/*
 * Turns a mouse press and release on this object's collider into a click that reports the id given
 * to Init; a release far from the press counts as a drag and is ignored.
 */
using UnityEngine;
using UnityEngine.Events;

namespace NordeRen
{
    public class CombatCharacterClick : MonoBehaviour
    {
        private Vector2 _downMousePosition;
        private Vector2 _upMousePosition;

        private UnityAction<int> _clickCallback;
        /// <summary>
        /// Stays -1 until Init; a click with no callback does nothing.
        /// </summary>
        private int _id = -1;

        private void OnMouseDown()
        {
            _downMousePosition = Input.mousePosition;
        }

        private void OnMouseUp()
        {
            _upMousePosition = Input.mousePosition;

            // Counts as a click when Extensions.AlmostEquals, with a tolerance of 10, treats the
            // press-to-release distance in screen pixels as zero.
            if (Extensions.AlmostEquals((_downMousePosition - _upMousePosition).magnitude, 0f, 10f))
            {
                OnFigurineClick();
            }
        }

        private void OnFigurineClick()
        {
            if (_clickCallback != null)
            {
                _clickCallback(_id);
            }
        }

        public void Init(UnityAction<int> selectOpponentCallback, int id)
        {
            _clickCallback = selectOpponentCallback;
            _id = id;
        }
    }
}
