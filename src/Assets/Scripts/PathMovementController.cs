/*
 * Moves this object's transform along a polyline of points, at a speed blended between minSpeed
 * and maxSpeed, and keeps its z unchanged. Callers start or redirect movement with move and stop
 * it with halt. They must drive it by calling update with the frame time. MovePath holds the
 * points, the per-segment lengths and the total length, while the controller tracks the distance
 * traveled from the path start. During movement it raises the callbacks given to registerEvent on
 * start, stop, horizontal direction changes and switches between level and vertical travel.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathMovementController : MonoBehaviour {
    public delegate void onFlipDelegate(bool isRight);
    public delegate void onStartDelegate();
    public delegate void onStopDelegate();
    public delegate void onVerticalMovement(bool isVertical);

    public enum State {
        Idle = 0,
        Move = 1
    }

    public enum Effect {
        Constant = 0,
        SlowFast = 1,
        FastSlow = 2,
        SlowFastSlow = 3
    }

    // move speed
    public float maxSpeed;
    public float minSpeed;
    // buffer distance
    public float maxBufferDist;

    /// <summary>
    /// Public copy of m_state that update refreshes. Writing to it does not change movement.
    /// </summary>
    public State state;
    public Effect effect;
    private State m_state;

    private MovePath m_path = new MovePath();

    public float velocity {
        get { return this.maxSpeed; }
        set { this.maxSpeed = value; }
    }
    public MovePath path {
        get { return m_path; }
    }

    // distance already traveled
    private float m_travelDist = 0;
    private float m_bufferDist = 0;
    private bool m_bufferFlag;
    private bool m_isVerticalMove;
    private bool m_facingRight = true;

    private event onFlipDelegate _onFlipEvent;
    private event onStartDelegate _onStartEvent;
    private event onStopDelegate _onStopEvent;
    private event onVerticalMovement _onVerticalMovement;

    /// <summary>
    /// This is not Unity's Update, so nothing advances unless the owner calls this each frame.
    /// </summary>
    public void update(float deltaTime) {
        this.state = m_state;
        if(m_state == State.Move) {
            _onMoving(deltaTime);
        }
    }

    /// <summary>
    /// Changes the stored facing without raising the flip event, so the next segment is compared
    /// against this value.
    /// </summary>
    public void setFacingRight(bool isRight) {
        m_facingRight = isRight;
    }

    public void registerEvent(onFlipDelegate flip, onStartDelegate start, onStopDelegate stop, onVerticalMovement ver) {
        this._onFlipEvent += flip;
        this._onStartEvent += start;
        this._onStopEvent += stop;
        this._onVerticalMovement += ver;
    }

    /// <summary>
    /// Update position the character should be
    /// </summary>
    /// <param name="deltaTime">delta time</param>
    private void _onMoving(float deltaTime) {
        float positionZ = transform.position.z;                     // save current position z value;

        float percentage = 0;                                       // calculate deceleration percentage @0: minSpeed, 1: maxSpeed
        // The Func curves receive the traveled distance and the buffer distance as fractions of
        // the total length. Constant always uses full speed.
        switch(effect) {
            case Effect.Constant:
            percentage = 1.0f;
            break;
            case Effect.FastSlow:
            percentage = Func.curve_fastSlow(m_travelDist / m_path.totalDistance, m_bufferDist / m_path.totalDistance);
            break;
            case Effect.SlowFast:
            percentage = Func.curve_slowFast(m_travelDist / m_path.totalDistance, m_bufferDist / m_path.totalDistance);
            break;
            case Effect.SlowFastSlow:
            percentage = Func.curve_slowFastSlow(m_travelDist / m_path.totalDistance, m_bufferDist / m_path.totalDistance);
            break;
        }

        // Speed blends linearly. With minSpeed 0.05, maxSpeed 2 and percentage 0.5 it is 1.025
        // units per second, or about 0.0205 in a 0.02 s frame.
        float deltaDist = (minSpeed + (maxSpeed - minSpeed) * percentage) * deltaTime;          // calculate traveled distance this time
        m_travelDist += deltaDist;                                                              // update distance already traveled

        Vector3 pos;                                                // new position
        // Take points (0,0), (3,0), (3,4), which have lengths 0, 3, 4. At traveled 5, getPointIdx
        // returns 2 and getDistance(1) is 3, so the object sits 2 units from (3,0) toward (3,4),
        // at (3,2).
        int pointIdx = m_path.getPointIdx(m_travelDist);
        if(pointIdx != -1) {                                                // if if doesn't reach target position yet
            // pointIdx is at least 1 here because lengths[0] is 0 and the traveled distance is
            // positive, so pointIdx - 1 is a valid index.
            Vector3 direct = m_path.points[pointIdx] - m_path.points[pointIdx - 1];
            Vector3 unitDirect = direct.normalized;
            
            pos = m_path.points[pointIdx - 1] + unitDirect * (m_travelDist - m_path.getDistance(pointIdx - 1));
            pos.z = positionZ;
            transform.position = pos;

            // Fires only when the horizontal sign differs from the stored facing. The assignment
            // inside the call updates the facing before passing it on. A purely vertical segment
            // leaves the facing alone.
            if(_onFlipEvent != null) {
                if(unitDirect.x > 0 && !m_facingRight) {
                    _onFlipEvent(m_facingRight = true);
                } else if(unitDirect.x < 0 && m_facingRight) {
                    _onFlipEvent(m_facingRight = false);
                }
            }

            // A unit y component beyond ±0.001 counts as vertical. The event fires only on
            // transitions between level and vertical segments, not every frame.
            if(m_isVerticalMove) {
                if(unitDirect.y < 0.001f && unitDirect.y > -0.001f) {
                    m_isVerticalMove = false;
                    if(_onVerticalMovement != null) {
                        _onVerticalMovement(m_isVerticalMove);
                    }
                }
            } else {
                if(unitDirect.y > 0.001f || unitDirect.y < -0.001f) {
                    m_isVerticalMove = true;
                    if(_onVerticalMovement != null) {
                        _onVerticalMovement(m_isVerticalMove);
                    }
                }
            }
        } else if(m_path.points.Count > 1) {                        // if has reached the target position (a path of one point has no direction)
            // Once past the last point, the object faces along the final segment, so it ends
            // looking the way it came.
            Vector3 unitDirect = (m_path.points[m_path.points.Count - 1] - m_path.points[m_path.points.Count - 2]).normalized;
            if(_onFlipEvent != null) {
                if(unitDirect.x > 0 && !m_facingRight) {
                    _onFlipEvent(m_facingRight = true);
                } else if(unitDirect.x < 0 && m_facingRight) {
                    _onFlipEvent(m_facingRight = false);
                }
            }
        }

        // Snaps to the last point, which drops any overshoot from the final step. It then ends
        // movement, which clears the path and fires the stop event.
        if(m_travelDist >= m_path.totalDistance) {                       // target position reached
            if(m_path.points.Count > 0) {
                pos = m_path.points[m_path.points.Count - 1];
                pos.z = positionZ;
                transform.position = pos;                       // set position to target position
            }

            this._moveEnd();                                    // stop moving
        }
    }

    /// <summary>
    /// When idle, the path is replaced and the start event fires. While moving, the traveled
    /// distance is kept: before any step the path is simply replaced, and otherwise the new points
    /// are spliced in at the current segment. In both moving cases only the buffer is recomputed,
    /// with no second start event.
    /// </summary>
    public void move(Vector3[] pathPoints) {
        if(m_state == State.Move) {
            // change needs a positive distance so that its splice index is at least 1, so the zero
            // case goes to set instead.
            if(m_travelDist == 0) {
                m_path.set(pathPoints);
            } else {
                m_path.change(m_travelDist, pathPoints);
            }
            this._moveChanged();
        } else {
            m_path.set(pathPoints);
            this._moveStart();
        }
    }

    /// <summary>
    /// With needNotifyOnEndEvent true, an idle controller still resets and raises the stop event.
    /// </summary>
    public void halt(bool needNotifyOnEndEvent = false) {
        if(m_state == State.Move || needNotifyOnEndEvent) {
            this._moveEnd();
        }
    }

    private void _moveStart() {
        m_bufferFlag = true;
        m_state = State.Move;
        this._onStart();
        if(_onStartEvent != null) {
            _onStartEvent();
        }
    }
    /// <summary>
    /// Resets the path, the distance and the state to Idle before notifying, so a stop handler can
    /// call move to start again.
    /// </summary>
    private void _moveEnd() {

        m_path.clear();
        m_travelDist = 0;
        m_bufferFlag = false;
        m_state = State.Idle;
        if(_onStopEvent != null) {
            _onStopEvent();
        }
    }
    private void _moveChanged() {
        this._onStart();
    }

    /// <summary>
    /// The buffer distance is maxBufferDist clamped to the path length, so a buffer of 2 on a path
    /// of 1.5 becomes 1.5. A minSpeed of 0 is raised to 0.05 for good, so a zero percentage still
    /// moves the object.
    /// </summary>
    private void _onStart() {
        m_bufferDist = this.maxBufferDist;
        if(m_path.totalDistance < m_bufferDist) {
            m_bufferDist = m_path.totalDistance;
        }
        if(this.minSpeed == 0) {
            this.minSpeed = 0.05f;
        }
    }

    /// <summary>
    /// Keeps the points alongside a list of lengths. lengths[0] is 0 and lengths[i] is the distance
    /// from point i-1 to point i. totalDistance is their sum.
    /// </summary>
    public class MovePath {
        private float _totalDistance = 0;
        private List<Vector3> _points = new List<Vector3>();
        private List<float> _lengths = new List<float>();

        public float totalDistance { get { return _totalDistance; } }
        public List<float> lengths { get { return _lengths; } }
        public List<Vector3> points { get { return _points; } }

        public void set(Vector3[] points) {
            this.clear();
            _points.AddRange(points);

            _lengths.Add(0);
            for(int i = 1; i < _points.Count; ++i) {
                _lengths.Add((_points[i] - _points[i - 1]).magnitude);
                _totalDistance += _lengths[i];
            }
        }
        /// <summary>
        /// Take points A(0,0), B(3,0), C(3,4) and dist 5. The loop stops at index 2 (3+4 ≥ 5), C is
        /// dropped and the new points follow B. The total restarts at 7-4 = 3, and the new lengths
        /// are measured from B. The segment being walked is replaced, and dist stays meaningful
        /// along the new path. A dist beyond the total leaves the path unchanged.
        /// </summary>
        public void change(float dist, Vector3[] points) {
            if(dist > _totalDistance) {
                return;
            }
            int changeIdx = 0;
            float accLength = 0;
            for(; changeIdx < _lengths.Count; ++changeIdx) {
                accLength += _lengths[changeIdx];
                if(accLength >= dist) {
                    break;
                }
            }
            this._points.RemoveRange(changeIdx, _points.Count - changeIdx);
            this._points.AddRange(points);
            _totalDistance = accLength - _lengths[changeIdx];
            _lengths.RemoveRange(changeIdx, _lengths.Count - changeIdx);
            for(; changeIdx < _points.Count; ++changeIdx) {
                _lengths.Add((_points[changeIdx] - _points[changeIdx - 1]).magnitude);
                _totalDistance += _lengths[changeIdx];
            }
        }
        public void clear() {
            _totalDistance = 0;
            _points.Clear();
            _lengths.Clear();
        }

        // get distance from 0 to this idx node
        public float getDistance(int idx) {
            if(idx >= this._points.Count) {
                idx = this._points.Count - 1;
            }
            float result = 0;
            int i = 0;
            for(; i <= idx; ++i) {
                result += this._lengths[i];
            }
            return result;
        }

        // get node idx by distance
        public int getPointIdx(float dist) {
            // Returns the first index whose cumulative length exceeds dist, which is the end point
            // of the segment containing dist. Once dist reaches the total it returns -1.
            float accuDist = 0;
            int i = 0;
            for(; i < this._points.Count; ++i) {
                accuDist += this._lengths[i];
                if(accuDist > dist) {
                    return i;
                }
            }
            return -1;
        }
    }
}
