using System;
using System.IO;

namespace LibEvremex.Sim_Wheel_One.Protocol;

/// <summary>
/// Interface for a dongle report.
/// </summary>
public interface IDongleInterface : IDisposable
{
    /// <summary>
    /// Parse a complete report.
    /// </summary>
    void ReadReport(in BinaryReader reader);

    /// <summary>
    /// Called before reports are exchanged.
    /// </summary>
    void Init();
}
