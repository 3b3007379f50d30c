namespace PrineVik.Core.Merge;

/// <summary>
/// A history of states: a state can be pushed, the previous one restored, and the one just
/// undone redone. Pushing after an undo discards whatever lay ahead.
/// </summary>
internal sealed class UndoBuffer<T>
{
    private readonly List<T> _states;
    private int _position;

    public UndoBuffer(T initial)
    {
        _states = [initial];
        _position = 0;
    }

    /// <summary>The state being worked with now.</summary>
    public T Current => _states[_position];

    /// <summary>The state a redo would move to.</summary>
    public T Next => _states[_position + 1];

    public bool CanUndo => _position > 0;
    public bool CanRedo => _position < _states.Count - 1;

    /// <summary>The number of states the buffer holds, including the initial one.</summary>
    public int Depth => _states.Count;

    /// <summary>Adds a state after the current one, discarding anything after it.</summary>
    public void Push(T state)
    {
        // Pushing after an undo drops the redo states, so that the history stays linear.
        if (_position < _states.Count - 1)
        {
            _states.RemoveRange(_position + 1, _states.Count - _position - 1);
        }

        _states.Add(state);
        _position = _states.Count - 1;
    }

    /// <summary>Replaces the current state without recording a step of its own.</summary>
    public void Replace(T state)
    {
        // Replace also drops the redo states, because they were derived from the state being
        // overwritten.
        if (_position < _states.Count - 1)
        {
            _states.RemoveRange(_position + 1, _states.Count - _position - 1);
        }

        _states[_position] = state;
    }

    public bool Undo()
    {
        if (!CanUndo)
        {
            return false;
        }

        _position--;
        return true;
    }

    public bool Redo()
    {
        if (!CanRedo)
        {
            return false;
        }

        _position++;
        return true;
    }
}
