using System;
using Clients.Reiss.Enums;

namespace Clients.Reiss.Exceptions;

/// <summary>
/// Отказ сервиса Reiss
/// </summary>
public class ReissException(ErrorType code, string message) : Exception(message)
{
    public ErrorType Code { get; } = code;
}
