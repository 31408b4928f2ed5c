// Stand-in for the Blazored.Modal package, which is not served here: only what this program calls.
// ModalService keeps the open dialogs of one circuit; ModalHost (in the layout) renders them.
using Microsoft.AspNetCore.Components;

namespace Blazored.Modal.Services
{
    public interface IModalService
    {
        IModalReference Show<TComponent>(string title, ModalParameters parameters, ModalOptions options) where TComponent : IComponent;

        IModalReference Show<TComponent>(string title, ModalOptions options) where TComponent : IComponent;
    }

    public interface IModalReference
    {
        Task<ModalResult> Result { get; }
    }

    /// <summary>
    /// Blazored.Modal's ModalResult also carries Data and a Confirmed flag; a result in this stub
    /// holds only Cancelled.
    /// </summary>
    public class ModalResult
    {
        public bool Cancelled { get; init; }
    }

    public class ModalService : IModalService
    {
        public List<BlazoredModalInstance> Open { get; } = [];

        public event Action OnChanged;

        public IModalReference Show<TComponent>(string title, ModalParameters parameters, ModalOptions options) where TComponent : IComponent
        {
            var instance = new BlazoredModalInstance(this, typeof(TComponent), title, parameters, options);
            Open.Add(instance);
            OnChanged?.Invoke();

            return instance;
        }

        public IModalReference Show<TComponent>(string title, ModalOptions options) where TComponent : IComponent =>
            Show<TComponent>(title, new ModalParameters(), options);

        internal void Close(BlazoredModalInstance instance)
        {
            Open.Remove(instance);
            OnChanged?.Invoke();
        }
    }
}

namespace Blazored.Modal
{
    using Blazored.Modal.Services;

    public class ModalParameters : Dictionary<string, object>
    {
    }

    public class ModalOptions
    {
        public string Class { get; set; }
    }

    /// <summary>
    /// One open dialog. It is cascaded to the component shown in it, which closes or cancels it.
    /// </summary>
    public class BlazoredModalInstance(ModalService service, Type componentType, string title, ModalParameters parameters, ModalOptions options) : IModalReference
    {
        private readonly TaskCompletionSource<ModalResult> _result = new();

        public Type ComponentType => componentType;

        public string Title => title;

        public ModalParameters Parameters => parameters;

        public ModalOptions Options => options;

        public Task<ModalResult> Result => _result.Task;

        /// <summary>
        /// Blazored.Modal also offers CloseAsync(ModalResult) for handing data back. This stub only
        /// closes with an empty result whose Cancelled is false.
        /// </summary>
        public Task CloseAsync() => Finish(false);

        public Task CancelAsync() => Finish(true);

        private Task Finish(bool cancelled)
        {
            service.Close(this);
            _result.TrySetResult(new ModalResult { Cancelled = cancelled });

            return Task.CompletedTask;
        }
    }
}
