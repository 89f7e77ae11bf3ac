// Stand-in for AwesomeEngine's state machine: an owner's current state, entered, updated and left in turn.
namespace AwesomeEngine.Tools.StateMachine
{
    /// <summary>A state of an owner; Enter runs on every entry, OnReEnter as well when it comes back.</summary>
    public abstract class State<T>
    {
        public T Owner { get; internal set; }
        internal bool wasEntered;

        public virtual void Enter() { }
        public virtual void OnReEnter(State<T> previousState) { }
        public virtual void Update() { }
        public virtual void Exit() { }
    }

    public class StateMachine<T>
    {
        public T Owner { get; private set; }
        public State<T> CurrentState { get; private set; }
        public State<T> PreviousState { get; private set; }

        public StateMachine(T owner)
        {
            Owner = owner;
        }

        public void ChangeState(State<T> state)
        {
            if (CurrentState != null)
                CurrentState.Exit();

            PreviousState = CurrentState;
            CurrentState = state;
            if (state == null)
                return;

            state.Owner = Owner;
            state.Enter();
            if (state.wasEntered)
                state.OnReEnter(PreviousState);
            state.wasEntered = true;
        }

        public void ChangeToPreviousState()
        {
            ChangeState(PreviousState);
        }

        public void Update()
        {
            if (CurrentState != null)
                CurrentState.Update();
        }
    }
}
