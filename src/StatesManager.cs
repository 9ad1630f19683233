/*
 * Runs a named-state machine as a coroutine on its GameObject. States are registered with optional
 * begin and end coroutines and a per-frame update, and setting State starts the loop if it is idle
 * or queues the next state. The loop runs begin to completion, calls update each frame until a
 * state is queued or ExitState is called, runs end to completion, then moves to the queued state.
 * StateTime and UpdateTime measure from the start of the current begin and update phases.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class StatesManager : MonoBehaviour {

    public delegate IEnumerator CoroutineStateHandler();
    public delegate void StateHandler();
    
    private List<StateControl> _states;
    private StateControl OldState;
    private StateControl CurrentState = null;
    private StateControl NextState = null;
    private bool Terminate = false;

    private bool _pendingState = false;
    private float _stateTime = 0f;
    private float _updateTime = 0f;

    /// <summary>
    /// True from a state request until the requested state's begin phase starts.
    /// </summary>
    public bool PendingState
    {
        get
        {
            return _pendingState;
        }
    }

    public string State {
        get
        {
            if (CurrentState != null) {
                return CurrentState.State;
            }
            return "Empty";
        }
        set {
            // Requests are ignored while the component is disabled or its object is inactive,
            // since a coroutine cannot start there.
            if (this.enabled && this.gameObject.activeSelf) {
                ChangeState(value);
            }
        }
    }

    public float StateTime
    {
        get
        {
            return Time.time - _stateTime;
        }
        private set
        {
            _stateTime = value;
        }
    }

    public float UpdateTime
    {
        get
        {
            return Time.time - _updateTime;
        }
        private set
        {
            _updateTime = value;
        }
    }

    void Awake()
    {
        _states = new List<StateControl>();
    }

    /// <summary>
    /// Unity stops coroutines when a component is disabled, so enabling it again restarts the loop
    /// at the current state's begin phase.
    /// </summary>
    void OnEnable()
    {
        if (CurrentState != null)
        {
            StartCoroutine(ExecuteStates());
        }
    }

    public void AddState(string State)
    {
        AddState(State, null, null, null);
    }

    /// <summary>
    /// Handlers may be null, and a state with none only waits a frame at begin and at end.
    /// Duplicate names are accepted, but lookups use the first match.
    /// </summary>
    public void AddState(string State, CoroutineStateHandler StateBegin, StateHandler StateUpdate, CoroutineStateHandler StateEnd) {
        StateControl state = new StateControl(gameObject, State);
        state.StateBegin += StateBegin;
        state.StateUpdate += StateUpdate;
        state.StateEnd += StateEnd;

        _states.Add(state);
    }

    private void ChangeState(string state) {
        StateControl state_t = _states.Where(t => t.State == state).FirstOrDefault();
        if (state_t != null) {
            if (CurrentState == null) {
                CurrentState = state_t;
                StartCoroutine(ExecuteStates());
            } else {
                // A request while a state runs replaces any earlier queued one, and requesting the
                // current state's own name runs its end and begin again.
                _pendingState = true;
                NextState = state_t;
            }
        }   
    }

    public bool HasState(string state)
    {
        StateControl state_t = _states.Where(t => t.State == state).FirstOrDefault();
        return state_t != null;
    }

    public void ExitState()
    {
        Terminate = true;
    }

    public void RemoveState(string state)
    {
        for (int i = 0; i < _states.Count; i++)
        {
            if (_states[i].State == state)
            {
                _states.RemoveAt(i);
                // Removes only the first state with that name. A running state keeps running,
                // since the loop holds its own reference.
                break;
            }
        }
    }

    private IEnumerator ExecuteStates() {

        while (CurrentState != null) {
            
            _pendingState = false;
            StateTime = Time.time;

            // Waits for the begin coroutine to finish before the first update call.
            yield return StartCoroutine(CurrentState.OnStateBegin());

            UpdateTime = Time.time;

            // Update calls continue each frame until a state is queued or ExitState sets
            // Terminate.
            while (NextState == null && Terminate == false) {
                CurrentState.OnStateUpdate();
                yield return 0;
            }

            yield return StartCoroutine(CurrentState.OnStateEnd());
            
            OldState = CurrentState;
            // After ExitState with nothing queued, CurrentState becomes null and the loop ends; the
            // next state set starts a new one.
            CurrentState = NextState;
            NextState = null;
            Terminate = false;
        }
    }

    private class StateControl
    {
        public string State;
        public GameObject Owner;

        public event StateHandler StateUpdate;
        public event CoroutineStateHandler StateBegin;
        public event CoroutineStateHandler StateEnd;

        public StateControl(GameObject Owner, string State) {
            this.State = State;
            this.Owner = Owner;
        }

        /// <summary>
        /// Yields once, so a missing begin or end handler still costs one frame.
        /// </summary>
        private IEnumerator Empty() {
            yield return 0;
        }

        public IEnumerator OnStateBegin() {
            if (StateBegin != null) {
                return StateBegin();
            }
            return Empty();
        }

        public IEnumerator OnStateEnd() {
            if (StateEnd != null) {
                return StateEnd();
            }
            return Empty();
        }

        public void OnStateUpdate() {
            if (StateUpdate != null) {
                StateUpdate();
            }
        }
    }
}
