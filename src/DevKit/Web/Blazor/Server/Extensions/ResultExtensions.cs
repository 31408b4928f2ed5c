using Blazored.Modal;
using Blazored.Toast.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Web.Blazor.Server.Services;

namespace SeldeLia.DevKit.Web.Blazor.Server.Extensions;

/// <summary>
/// The steps a component takes with a service result. Each step that returns the result can be
/// chained to the next.
/// </summary>
public static class ResultExtensions
{
    /// <summary>
    /// A success toast with the result's message, or an error toast.
    /// </summary>
    public static TResult ShowToast<TResult>(this TResult result, IToastService toastService) where TResult : Result
    {
        if (result.IsSuccess)
            toastService.ShowSuccess(result.Message);
        else
            toastService.ShowError(result.Message);

        return result;
    }

    public static TResult ShowErrorToast<TResult>(this TResult result, IToastService toastService) where TResult : Result
    {
        if (!result.IsSuccess)
            toastService.ShowError(result.Message);

        return result;
    }

    /// <summary>
    /// Publishes the key to the circuit's listeners when the result succeeded. No listener reads a
    /// payload.
    /// </summary>
    public static TResult PublishMessage<TResult>(this TResult result, MessageService messageService, string messageKey, string payload) where TResult : Result
    {
        if (result.IsSuccess)
            messageService.Publish(messageKey);

        return result;
    }

    /// <summary>
    /// Closes the dialog when the result succeeded; after a failure it stays open for another try.
    /// </summary>
    public static void CloseModal(this Result result, BlazoredModalInstance modalInstance)
    {
        if (result.IsSuccess)
            _ = modalInstance.CloseAsync();
    }
}
