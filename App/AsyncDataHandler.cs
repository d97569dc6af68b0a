/*
 * Bundles three callbacks for a streamed load and lets them be combined or removed as a unit, so
 * Source keeps one merged handler for all listeners. Source tracks whether its buffered items are
 * OutOfDate, Refreshing or UpToDate. Refresh starts or restarts a load, and only a derived class
 * can feed items through ReceiveData and end the load with FinishReceiving, since both are
 * protected. TryCopyTo and GetEnumerator expose the buffer only once the load is UpToDate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Should be method scoped . A little easier to use
/// than interfaces here.
/// </summary>
public struct AsyncDataHandler<T>
{
  public readonly Action OnStart;
  public readonly Action<T> OnDataReceived;
  public readonly Action OnFinish;

  public AsyncDataHandler(Action onStart, Action<T> onDataReceived, Action onFinish)
  {
    OnStart = onStart;
    OnDataReceived = onDataReceived;
    OnFinish = onFinish;
  }

  public static AsyncDataHandler<T> operator +(AsyncDataHandler<T> a, AsyncDataHandler<T> b)
  {
    // Delegates are combined field by field, so each callback of b runs after the matching one of
    // a, and a null field on either side is simply skipped.
    return new AsyncDataHandler<T>(a.OnStart + b.OnStart, a.OnDataReceived + b.OnDataReceived, a.OnFinish + b.OnFinish);
  }

  public static AsyncDataHandler<T> operator -(AsyncDataHandler<T> a, AsyncDataHandler<T> b)
  {
    // Delegate subtraction removes matching delegates, so the same delegate instances given to
    // AddHandler must be passed to RemoveHandler.
    return new AsyncDataHandler<T>(a.OnStart - b.OnStart, a.OnDataReceived - b.OnDataReceived, a.OnFinish - b.OnFinish);
  }

  public abstract class Source : IAsyncDataSource<T>
  {
    public enum State
    { 
      OutOfDate,
      Refreshing,
      UpToDate,
    }
    
    public State CurrentState { get; private set; } = State.OutOfDate;
    public bool IsUpToDate => CurrentState == State.UpToDate;

    private readonly List<T> Datas = new List<T>();
    private AsyncDataHandler<T> _handler;

    public void AddHandler(AsyncDataHandler<T> handler)
    {
      _handler += handler;
    }

    public void RemoveHandler(AsyncDataHandler<T> handler)
    {
      _handler -= handler;
    }
    
    /// <summary>
    /// Without force, a running load is left alone and finished data is kept, while OutOfDate
    /// always starts a load. With force, a running load is cancelled first, so CancelReceiving runs
    /// before the new StartReceiving.
    /// </summary>
    public void Refresh(bool force)
    {
      switch (CurrentState)
      {
        case State.Refreshing:
          if (force)
          {
            CancelReceiving();
            StartReceiving();
          }
          break;

        case State.UpToDate:
          if (force)
          {
            StartReceiving();
          }
          break;
        
        case State.OutOfDate:
        default:
          StartReceiving();
          break;
      }
    }
    
    protected virtual void StartReceiving()
    {
      CurrentState = State.Refreshing;
      // Clearing here means the buffer only holds items from the current load.
      Datas.Clear();
      _handler.OnStart?.Invoke();
    }

    protected virtual void ReceiveData(T data)
    {
      try
      {
        Datas.Add(data);
        _handler.OnDataReceived?.Invoke(data);
      }
      catch (Exception e)
      {
        // When a listener throws, the exception is logged and the item is taken back out of the
        // buffer, so an item whose callback threw is not kept.
        Debug.LogException(e);
        Datas.Remove(data);
      }
    }

    protected virtual void FinishReceiving()
    {
      CurrentState = State.UpToDate;
      _handler.OnFinish?.Invoke();
    }
    
    protected virtual void CancelReceiving()
    {
      CurrentState = State.OutOfDate;
    }

    /// <summary>
    /// Appends to the given list without clearing it, and leaves the list untouched while the
    /// source is not UpToDate.
    /// </summary>
    public bool TryCopyTo(IList<T> list)
    {
      if (!IsUpToDate)
      {
        return false;
      }

      foreach (var t in Datas)
      {
        list.Add(t);
      }

      return true;
    }

    public List<T>.Enumerator GetEnumerator()
    {
      // Returning the list's struct enumerator lets foreach run over the source directly.
      if (!IsUpToDate) throw new InvalidOperationException(this + " is not UpToDate");
      return Datas.GetEnumerator();
    }
  }
}
