/*
 * Flag values for a phone setup view; ShowAll combines both bits into 3.
 */
using System;

namespace Presentation.Core.Helpers
{
    [Flags]
    public enum SetupPhoneViewState
    {
        Default = 0,
        ShowStep = 1,
        ShowSkip = 1 << 1,
        ShowAll = ShowStep | ShowSkip
    }
}
