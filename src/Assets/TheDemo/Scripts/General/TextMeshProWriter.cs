/*
 * Types _fullString into the text component one character per _addInterval seconds, appending to
 * whatever text it already holds.
 */
using TMPro;
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public class TextMeshProWriter : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _textMesh;
        [SerializeField] private string _fullString;

        private float _timeSinceLastAdd;
        [SerializeField] private float _addInterval = 1;
        private int _prevIndexAdded = -1;

        void Update()
        {
            // Stops once the last index has been added, and an empty string stops at once.
            if (_prevIndexAdded >= _fullString.Length - 1)
                return;

            _timeSinceLastAdd += Time.deltaTime;
            if (_timeSinceLastAdd >= _addInterval)
            {
                // Subtracting the interval keeps leftover time, but at most one character is added
                // per frame.
                _timeSinceLastAdd -= _addInterval;
                _prevIndexAdded++;
                _textMesh.text += _fullString[_prevIndexAdded];
            }
        }
    }
}
