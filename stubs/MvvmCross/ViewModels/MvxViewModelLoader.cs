// Stand-in for MvvmCross's view model loader: builds the view model through the container, calls
// Prepare() and Prepare(parameter), then starts Initialize() (awaited later by navigation).
using System;
using MvvmCross.IoC;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);

        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        private readonly IMvxIoCProvider _iocProvider;

        public MvxViewModelLoader(IMvxIoCProvider iocProvider)
        {
            _iocProvider = iocProvider;
        }

        public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            if (request is MvxViewModelInstanceRequest { ViewModelInstance: not null } instanceRequest)
                return instanceRequest.ViewModelInstance;

            var viewModel = Construct(request.ViewModelType);
            viewModel.Prepare();
            viewModel.InitializeTask = MvxNotifyTask.Create(viewModel.Initialize);
            return viewModel;
        }

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param)
        {
            if (request is MvxViewModelInstanceRequest { ViewModelInstance: not null } instanceRequest)
                return instanceRequest.ViewModelInstance;

            var viewModel = Construct(request.ViewModelType);
            if (viewModel is not IMvxViewModel<TParameter> withParameter)
                throw new InvalidOperationException($"{request.ViewModelType.FullName} does not take a {typeof(TParameter).Name} parameter");

            viewModel.Prepare();
            withParameter.Prepare(param);
            viewModel.InitializeTask = MvxNotifyTask.Create(viewModel.Initialize);
            return viewModel;
        }

        // A registered view model type is resolved; any other is built through its constructor.
        private IMvxViewModel Construct(Type viewModelType)
        {
            var viewModel = _iocProvider.CanResolve(viewModelType)
                ? _iocProvider.Resolve(viewModelType)
                : _iocProvider.IoCConstruct(viewModelType);
            return (IMvxViewModel)viewModel;
        }
    }
}
