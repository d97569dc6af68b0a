/*
 * Declares an interface for objects that expose a read-only string ID.
 */
using UnityEngine;

namespace WinDocky
{
    public interface IHasIdentifier
    {
        string ID { get; }
    }
}
