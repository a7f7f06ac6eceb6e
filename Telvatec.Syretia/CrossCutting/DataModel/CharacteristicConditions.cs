/*
 * Flag set of condition letters; each member is its own bit, so several combine in one value.
 */
using System;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    [Flags]
    public enum CharacteristicConditions
    {
        None = 0,

        E = 1 << 0,

        F = 1 << 1,

        L = 1 << 2,

        M = 1 << 3,

        P = 1 << 4,

        R = 1 << 5,

        S = 1 << 6,

        T = 1 << 7,

        U = 1 << 8,
    }
}
