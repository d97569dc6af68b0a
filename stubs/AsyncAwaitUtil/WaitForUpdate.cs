// Stand-in for AsyncAwaitUtil's WaitForUpdate: awaiting it resumes on the main thread at the next
// frame's update (used to come back to the main thread from a background task).
using UnityEngine;

public class WaitForUpdate : CustomYieldInstruction
{
    public override bool keepWaiting => false;
}
