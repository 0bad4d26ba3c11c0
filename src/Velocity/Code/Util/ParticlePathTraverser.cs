/*
 * Moves this object along a polyline of world points at constant speed, driven either by Update
 * after Run or by a timeline through ITimeControl. Run and UpdatePointData copy the points, cut
 * them to the _startIndex.._endIndex range and build a table of cumulative distances.
 * UpdatePosition then turns _currentDistance into a segment and an interpolated position, and
 * turns the object toward that segment's direction. Update advances the distance by speed times
 * delta time, looping or stopping at the end. While a control track holds the object,
 * OnControlTimeStart makes Update return early, and SetTime sets the distance from the track time
 * instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Velocity.Code.Util
{
    using UnityEngine;
    using UnityEngine.Timeline;
    using System.Collections.Generic;

    public class ParticlePathTraverser : MonoBehaviour, ITimeControl
    {
        [Header("Movement Settings")]
        [SerializeField] private float _speed = 5f;

        [Tooltip("NOTE: looping is not supported for when using in control track of timeline")]
        [SerializeField] private bool _loop = true;

        [Header("Path Options")]
        [SerializeField] private int _startIndex = 0;
        /// <summary>
        /// A negative end index means the last point, and values past the end are clamped in
        /// ApplyIndexFiltering.
        /// </summary>
        [SerializeField] private int _endIndex = -1;

        [Header("Debug")]
        [SerializeField] private bool _drawPath = false;
        [SerializeField] private Color _pathColor = Color.yellow;

        private List<Vector3> _pathPoints;
        /// <summary>
        /// _currentDistance is the distance travelled from the first filtered point in world units.
        /// _currentSegment i is the segment between _pathPoints[i] and _pathPoints[i + 1].
        /// </summary>
        private float _currentDistance;
        private int _currentSegment;
        private bool _isTraversing = false;
        /// <summary>
        /// _cumulativeDistances[i] is the path length from point 0 to point i, so the array has one
        /// entry per point and its last entry equals _totalPathLength.
        /// </summary>
        private float[] _cumulativeDistances; // Cache for performance
        private float _totalPathLength;

        /// <summary>
        /// Both callbacks fire only from Update-driven movement: OnPathCompleted fires once when a
        /// non-looping path reaches its end, and OnProgressChanged fires on every such frame with
        /// progress in 0..1. SetTime and SetProgress raise neither.
        /// </summary>
        public System.Action OnPathCompleted;
        public System.Action<float> OnProgressChanged;

        /// <summary>
        /// This is set while a timeline control track owns the time, and it stops Update from
        /// moving the object.
        /// </summary>
        private bool _controlledByTimeControl = false;

        private void Update()
        {
            if (_controlledByTimeControl)
            {
                return;
            }

            // The count check also covers a filtered path that has fewer than two points.
            if (_isTraversing && _pathPoints != null && _pathPoints.Count > 1)
            {
                UpdateMovement();
            }
        }

        public void Run(List<Vector3> pathPoints)
        {
            // With fewer than two points no segment can be formed, so nothing changes and any
            // earlier traversal continues.
            if (pathPoints == null || pathPoints.Count < 2)
            {
                Debug.LogError("Need at least 2 points to traverse!");
                return;
            }

            // Store original path before filtering
            _pathPoints = new List<Vector3>(pathPoints);

            // Apply index range filtering
            ApplyIndexFiltering();

            // Pre-calculate cumulative distances for performance
            CalculateCumulativeDistances();

            // Initialize movement state
            _currentDistance = 0f;
            // The distance restarts at the first filtered point, which is the original point at
            // _startIndex when that index is in range.
            _currentSegment = 0;
            _isTraversing = true;

            // Set initial position
            transform.position = _pathPoints[0];
        }

        public void UpdatePointData(List<Vector3> newPathPoints)
        {
            if (newPathPoints == null || newPathPoints.Count < 2)
            {
                Debug.LogError("Need at least 2 points to update!");
                return;
            }

            bool wasTraversing = _isTraversing;
            Vector3 currentPosition = transform.position;
            float currentProgress = 0f;
            int previousPointCount = _pathPoints?.Count ?? 0;

            // Calculate current progress if traversing
            if (wasTraversing && _totalPathLength > 0)
            {
                // Progress is measured against the old path length here, before the tables are
                // rebuilt below, so it has to be taken at this point.
                currentProgress = _currentDistance / _totalPathLength;
            }

            // Update path data
            _pathPoints = new List<Vector3>(newPathPoints);
            ApplyIndexFiltering();
            CalculateCumulativeDistances();

            // If we were traversing, try to maintain position/progress
            if (wasTraversing)
            {
                // Try to find the closest point on the new path to current position
                if (previousPointCount == _pathPoints.Count)
                {
                    // Same number of points - try to maintain relative position
                    int closestIndex = FindClosestPointIndex(currentPosition);
                    // With an unchanged point count the object jumps to the start of the segment
                    // that begins at the nearest point; for example, nearest point 3 gives
                    // distance _cumulativeDistances[3]. If the nearest point is the last one, the
                    // segment is Count - 1; UpdatePosition clamps it to Count - 2 and places the
                    // object at that segment's far end.
                    _currentSegment = Mathf.Max(0, closestIndex);
                    _currentDistance = _currentSegment < _cumulativeDistances.Length ?
                        _cumulativeDistances[_currentSegment] : 0f;
                }
                else
                {
                    // Different number of points - try to maintain progress percentage
                    _currentDistance = currentProgress * _totalPathLength;

                    // Find appropriate segment for current distance
                    _currentSegment = 0;
                    // This scans for the first segment whose end distance is at or beyond the
                    // target; SetProgress uses the same search.
                    for (int i = 0; i < _cumulativeDistances.Length - 1; i++)
                    {
                        if (_currentDistance <= _cumulativeDistances[i + 1])
                        {
                            _currentSegment = i;
                            break;
                        }
                    }
                }

                // Resume traversal with new data
                _isTraversing = true;
                // The object is placed on the new path immediately rather than at the next Update.
                // An object that was not traversing keeps its position and state; only its path
                // data changes.
                UpdatePosition();
            }
        }

        /// <summary>
        /// Stop individual movement.
        /// </summary>
        public void Stop()
        {
            _isTraversing = false;
        }

        /// <summary>
        /// Pause at a particular point.
        /// </summary>
        public void Pause()
        {
            _isTraversing = false;
        }

        /// <summary>
        /// Continue moving after a stop or pause.
        /// </summary>
        public void Resume()
        {
            // Resume continues from the stored distance rather than restarting, and it does
            // nothing before a path has been given.
            if (_pathPoints != null && _pathPoints.Count > 1)
                _isTraversing = true;
        }

        public void SetProgress(float normalizedProgress)
        {
            // Run or UpdatePointData must have built the tables first. _isTraversing is left as it
            // is, so a paused object simply jumps to the new point.
            if (_pathPoints == null || _cumulativeDistances == null)
                return;

            normalizedProgress = Mathf.Clamp01(normalizedProgress);
            _currentDistance = normalizedProgress * _totalPathLength;

            // Find the appropriate segment
            _currentSegment = 0;
            // Example: on a path with cumulative distances [0, 3, 7], progress 0.5 gives distance
            // 3.5. The loop skips segment 0 (3.5 > 3) and picks segment 1, placing the object an
            // eighth of the way along it.
            for (int i = 0; i < _cumulativeDistances.Length - 1; i++)
            {
                if (_currentDistance <= _cumulativeDistances[i + 1])
                {
                    _currentSegment = i;
                    break;
                }
            }

            UpdatePosition();
        }

        private void ApplyIndexFiltering()
        {
            if (_pathPoints == null || _pathPoints.Count == 0)
                return;

            int startIdx = Mathf.Max(0, _startIndex);
            // Example: with 10 points, _startIndex 2 and _endIndex -1 keep points 2..9, and an
            // _endIndex of 20 is clamped to 9.
            int endIdx = _endIndex < 0 ? _pathPoints.Count - 1 : Mathf.Min(_endIndex, _pathPoints.Count - 1);

            // If the start is past the end of the list or after the end index, the whole path is
            // kept without filtering.
            if (startIdx < _pathPoints.Count && endIdx >= startIdx)
            {
                _pathPoints = _pathPoints.GetRange(startIdx, endIdx - startIdx + 1);
            }
        }

        private void CalculateCumulativeDistances()
        {
            if (_pathPoints == null || _pathPoints.Count < 2)
                return;

            // Example: the points (0,0,0), (3,0,0) and (3,4,0) give [0, 3, 7] and a total length
            // of 7.
            _cumulativeDistances = new float[_pathPoints.Count];
            _cumulativeDistances[0] = 0f;

            for (int i = 1; i < _pathPoints.Count; i++)
            {
                float segmentLength = Vector3.Distance(_pathPoints[i - 1], _pathPoints[i]);
                _cumulativeDistances[i] = _cumulativeDistances[i - 1] + segmentLength;
            }

            _totalPathLength = _cumulativeDistances[_cumulativeDistances.Length - 1];
        }

        private int FindClosestPointIndex(Vector3 position)
        {
            if (_pathPoints == null || _pathPoints.Count == 0)
                return 0;

            int closestIndex = 0;
            // On a tie the lower index is kept, because only a strictly smaller distance replaces
            // the current best.
            float closestDistance = Vector3.Distance(position, _pathPoints[0]);

            for (int i = 1; i < _pathPoints.Count; i++)
            {
                float distance = Vector3.Distance(position, _pathPoints[i]);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestIndex = i;
                }
            }

            return closestIndex;
        }
        private void UpdateMovement(double time)
        {
            // The distance comes straight from the track time, so the position does not depend on
            // frame rate and never loops. Distances past the end stay at the last point because
            // UpdatePosition clamps both the segment and t. The segment is reset to 0 so that
            // UpdatePosition's forward-only scan also works when time moves backwards.
            _currentDistance = (float)(time * _speed);
            _currentSegment = 0;
            UpdatePosition();
        }

        private void UpdateMovement()
        {
            _currentDistance += _speed * Time.deltaTime;

            // Check for completion
            if (_currentDistance >= _totalPathLength)
            {
                if (_loop)
                {
                    // Looping restarts at distance 0 and drops any overshoot past the end, so the
                    // object snaps back to the first point.
                    _currentDistance = 0f;
                    _currentSegment = 0;
                }
                else
                {
                    // Clamping to the total length leaves the object exactly on the last point.
                    _currentDistance = _totalPathLength;
                    _isTraversing = false;
                    OnPathCompleted?.Invoke();
                }
            }

            UpdatePosition();

            // Invoke progress callback
            float progress = _totalPathLength > 0 ? _currentDistance / _totalPathLength : 0f;
            OnProgressChanged?.Invoke(progress);
        }

        private void UpdatePosition()
        {
            if (_pathPoints == null || _pathPoints.Count < 2)
                return;

            // Advance to the segment that contains the current distance
            while (_currentSegment < _cumulativeDistances.Length - 1 &&
               _currentDistance > _cumulativeDistances[_currentSegment + 1])
            {
                _currentSegment++;
            }

            // The scan only moves forward from _currentSegment, which is why callers reset it to 0
            // before a backward jump. Example: with [0, 3, 7] and distance 5, segment 0 advances
            // to 1 (5 > 3), and t = (5 - 3) / 4 = 0.5, halfway between the second and third
            // points. The clamp keeps segment + 1 inside the list for distances past the end.
            _currentSegment = Mathf.Clamp(_currentSegment, 0, _pathPoints.Count - 2);

            // Calculate interpolation parameter
            float segmentStart = _cumulativeDistances[_currentSegment];
            float segmentLength = _cumulativeDistances[_currentSegment + 1] - segmentStart;
            // Two equal consecutive points make a zero-length segment, and t falls back to 0
            // instead of dividing by zero.
            float t = segmentLength > 0 ? (_currentDistance - segmentStart) / segmentLength : 0f;
            t = Mathf.Clamp01(t);

            // Interpolate between points
            Vector3 startPoint = _pathPoints[_currentSegment];
            Vector3 endPoint = _pathPoints[_currentSegment + 1];
            Vector3 newPosition = Vector3.Lerp(startPoint, endPoint, t);

            // Update position
            transform.position = newPosition;

            // Update rotation to face movement direction
            Vector3 direction = (endPoint - startPoint).normalized;
            // Equal points give a zero direction, which LookRotation cannot use, so rotation is
            // skipped for them. Using Time.deltaTime as the blend factor eases the facing toward
            // each segment over several frames instead of snapping to it.
            if (direction != Vector3.zero)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(direction), Time.deltaTime);
            }
        }

        private void OnDrawGizmos()
        {
            // Gizmos use the filtered path, so only the range actually traversed is drawn: green
            // at its start, blue at its end, and a red sphere on the object while it is
            // traversing.
            if (_drawPath && _pathPoints != null && _pathPoints.Count > 1)
            {
                // Draw path
                Gizmos.color = _pathColor;
                for (int i = 0; i < _pathPoints.Count - 1; i++)
                {
                    Gizmos.DrawLine(_pathPoints[i], _pathPoints[i + 1]);
                }

                // Draw current position
                if (_isTraversing)
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawSphere(transform.position, 0.1f);
                }

                // Draw start/end points
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(_pathPoints[0], 0.15f);
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(_pathPoints[_pathPoints.Count - 1], 0.15f);
            }
        }

        /// <summary>
        /// Get the current progress along the path (0-1).
        /// </summary>
        public float CurrentProgress => _totalPathLength > 0 ? _currentDistance / _totalPathLength : 0f;

        /// <summary>
        /// Check if currently traversing.
        /// </summary>
        public bool IsTraversing => _isTraversing;

        /// <summary>
        /// Get the total path length.
        /// </summary>
        public float TotalPathLength => _totalPathLength;

        /// <summary>
        /// Get the current segment index.
        /// </summary>
        public int CurrentSegment => _currentSegment;

        /// <summary>
        /// Get the number of points in the path.
        /// </summary>
        public int TotalPoints => _pathPoints?.Count ?? 0;

        /// <summary>
        /// Get the current world position.
        /// </summary>
        public Vector3 CurrentPosition => transform.position;

        /// <summary>
        /// A timeline control track calls this with its local time. If Run was never called,
        /// UpdatePosition returns without moving the object.
        /// </summary>
        public void SetTime(double time)
        {
            Debug.Log("ParticlePathTraversser: SetTime");
            UpdateMovement(time);
        }

        public void OnControlTimeStart()
        {
            Debug.Log("ParticlePathTraversser: OnControlTimeStart");
            _controlledByTimeControl = true;
        }

        public void OnControlTimeStop()
        {
            // Once control is returned, Update continues from the distance the track last set,
            // provided traversal is on.
            _controlledByTimeControl = false;
        }
    }
}
