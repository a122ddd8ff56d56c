/*
 * Carries one yes/no outcome to Complete handlers; ConfirmForm sets it true only for its confirm
 * button.
 */
using System;

namespace dalbeVia.Extra;

// ********************************************************************************
public class CompletedEventArgs : EventArgs
{
    public bool Result;

    public CompletedEventArgs(bool InResult)
    {
        Result = InResult;
    }
}
