/*
 * Contract for a refreshable list of T that notifies registered handlers, reports staleness and
 * state, and copies out its contents.
 */
using System.Collections.Generic;

public interface IAsyncDataSource<T>
{
    void AddHandler(AsyncDataHandler<T> handler);
    List<T>.Enumerator GetEnumerator();
    bool IsUpToDate { get; }
    void Refresh(bool force);
    void RemoveHandler(AsyncDataHandler<T> handler);
    bool TryCopyTo(IList<T> list);
    AsyncDataHandler<T>.Source.State CurrentState { get; }
}
