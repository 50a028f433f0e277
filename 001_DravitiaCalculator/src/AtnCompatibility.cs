using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Antlr4.Runtime.Atn;

namespace Dravitia.Calculator;

/// <summary>
/// CalculatorParser.cs carries an ATN whose serialization UUID (AADB8D7E-…, lexer actions added) is
/// not in Antlr4.Runtime 4.6.6's list of supported UUIDs, so its type initializer would throw. This
/// registers that UUID with the deserializer when the assembly loads, before the ATN is read.
/// </summary>
static class AtnCompatibility
{
#pragma warning disable CA2255 // a library module initializer is intended here
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void RegisterParserUuid()
    {
        var uuid = new Guid("AADB8D7E-AEEF-4415-AD2B-8204D6CF042E");
        var field = typeof(ATNDeserializer).GetField("SupportedUuids", BindingFlags.Static | BindingFlags.NonPublic);
        if (field?.GetValue(null) is List<Guid> supported && !supported.Contains(uuid))
            supported.Add(uuid);
    }
}
