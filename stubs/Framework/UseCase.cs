// Substituto mínimo das bases de apresentação do framework Solribex (modelo, apresentador e fábrica).
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Solribex.Presentation.View.UseCase;

/// <summary>
/// Base dos modelos de apresentação: recebe a entrada ao ser empilhado (OnRunStarting),
/// devolve a saída com Finish, limpa em OnRunFinishing e avisa mudanças de propriedade.
/// Pode ser executado de novo depois de encerrado ou liberado (os modelos são singletons).
/// </summary>
public abstract class PresentationModelBase<TIn, TOut> : INotifyPropertyChanged, IDisposable
{
    // Navegação que empilhou este modelo por último.
    internal NavigationController Navegacao { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    protected abstract Task OnRunStarting(TIn input);

    protected virtual Task OnRunFinishing() => Task.CompletedTask;

    // Sai da pilha e completa o PushAsync com o resultado; false se não estava na pilha.
    protected Task<bool> Finish(TOut result) =>
        Navegacao?.RetirarAsync(this, result) ?? Task.FromResult(false);

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    internal Task IniciarExecucao(TIn input) => OnRunStarting(input);

    internal Task EncerrarExecucao() => OnRunFinishing();
}

/// <summary>Apresentador (a "view") que hospeda o modelo dado pelo contêiner.</summary>
public class PresenterBase<TModel, TIn, TOut>(TModel model)
{
    public TModel Model { get; } = model;
}

/// <summary>Fábrica do contêiner: cada Create() resolve um T.</summary>
public class Factory<T>(IServiceProvider provedor)
{
    public T Create() => (T)(provedor.GetService(typeof(T))
        ?? throw new InvalidOperationException($"{typeof(T)} não está registrado no contêiner."));
}
