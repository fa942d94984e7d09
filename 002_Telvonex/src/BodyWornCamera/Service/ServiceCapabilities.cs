/*
 * Flags for optional service features; None means that no optional feature is offered.
 */
using System;

namespace Telvonex.BodyWornCamera.Service
{
    [Flags]
    public enum ServiceCapabilities
    {
        None = 0,
        RetentionTimeConfiguration = 1
    }
}
