namespace SeldeLia.DevKit.Core.Helpers;

/// <summary>
/// The outcome of a service call: success or failure, with a message for the user.
/// </summary>
public class Result
{
    public bool IsSuccess { get; init; }

    public string Message { get; init; } = "";

    public static Result Success(string message = "") => new() { IsSuccess = true, Message = message };

    public static Result Failure(string message) => new() { Message = message };
}

/// <summary>
/// A result that carries a value when it succeeds.
/// </summary>
public class Result<T> : Result
{
    public T Value { get; init; }

    public static Result<T> Success(T value, string message = "") => new() { IsSuccess = true, Value = value, Message = message };

    public new static Result<T> Failure(string message) => new() { Message = message };
}
