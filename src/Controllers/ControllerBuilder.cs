/*
 * Wraps an already created controller in a fluent chain. Each call configures the controller and
 * returns the builder, and Build or BuildAsync finally runs Initialize. Setter calls take effect
 * in the order they are chained, so a later call can override an earlier one.
 */
using System;
using System.Threading.Tasks;
using Monosyne;
using Monosyne.Ext;
using Monosyne.Scene.V2;
using SYDENOR.Common.Controllers.Infra;
using SYDENOR.Common.UI;

namespace SYDENOR.Common.Controllers
{
    public class ControllerBuilder<T> where T : ControllerBase
    {
        private readonly T _controller;

        public ControllerBuilder(T controller)
        {
            _controller = controller;
        }

        public ControllerBuilder<T> Set(Action<T> modifier)
        {
            modifier(_controller);
            return this;
        }

        public ControllerBuilder<T> WithCanvas(SceneObject canvas)
        {
            _controller.SetCanvas(canvas);
            return this;
        }

        public ControllerBuilder<T> WithContext(IViewContext viewContext)
        {
            _controller.SetViewContext(viewContext);
            // This also points the canvas at the context's view. A WithCanvas call made earlier is
            // overwritten, and one made later replaces the view.
            _controller.SetCanvas(viewContext.View);
            return this;
        }

        public T Build()
        {
            // Initialize runs on every call, so building twice initializes the same controller
            // twice.
            _controller.Initialize();
            return _controller;
        }

        public Task<T> BuildAsync()
        {
            // With fast initialization, Build runs on the calling thread and its result is wrapped
            // in a completed task. Otherwise Build is handed to TaskUtils.Run.
            if (_controller.HasFastInitialization)
            {
                return Task.FromResult(Build());
            }
            return TaskUtils.Run(Build);
        }
    }
}
