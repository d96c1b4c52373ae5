// Substituto mínimo da navegação do framework Solribex: uma pilha de modelos de apresentação.
using Solribex.Presentation.View.UseCase;

namespace Solribex.Presentation.View;

/// <summary>
/// Pilha de telas. PushAsync põe o modelo no topo, roda OnRunStarting(entrada) e termina com a saída
/// quando o modelo chama Finish(saida) ou é retirado (saída default). PopAsync retira e roda OnRunFinishing.
/// </summary>
public class NavigationController
{
    private readonly object trava = new();
    private readonly List<Tela> pilha = [];

    /// <summary>Modelo no topo da pilha (null quando vazia).</summary>
    public object Topo
    {
        get
        {
            lock (trava) return pilha.Count == 0 ? null : pilha[^1].Modelo;
        }
    }

    public event EventHandler TopoAlterado;

    public async Task<TOut> PushAsync<TModel, TIn, TOut>(PresenterBase<TModel, TIn, TOut> presenter, TIn input)
    {
        if (presenter.Model is not PresentationModelBase<TIn, TOut> modelo)
            throw new InvalidOperationException($"{typeof(TModel).Name} não é um PresentationModelBase<{typeof(TIn).Name}, {typeof(TOut).Name}>.");

        var execucao = new TaskCompletionSource<TOut>();
        var tela = new Tela(modelo, modelo.EncerrarExecucao, resultado => execucao.TrySetResult(resultado is TOut saida ? saida : default));
        lock (trava) pilha.Add(tela);
        modelo.Navegacao = this;
        TopoAlterado?.Invoke(this, EventArgs.Empty);

        try
        {
            Task inicio = modelo.IniciarExecucao(input);
            if (await Task.WhenAny(inicio, execucao.Task) == inicio) await inicio;
        }
        catch
        {
            // Se o início falha, a tela sai da pilha e a falha vai para quem empilhou.
            lock (trava) pilha.Remove(tela);
            TopoAlterado?.Invoke(this, EventArgs.Empty);
            throw;
        }
        return await execucao.Task;
    }

    public Task<Void> PushAsync<TModel, TIn>(PresenterBase<TModel, TIn, Void> presenter, TIn input) =>
        PushAsync<TModel, TIn, Void>(presenter, input);

    public Task<Void> PushAsync<TModel>(PresenterBase<TModel, Void, Void> presenter) =>
        PushAsync<TModel, Void, Void>(presenter, Void.Value);

    // Aceita um modelo abaixo do topo: retira tudo até ele, inclusive.
    public Task<bool> PopAsync<TIn>(PresentationModelBase<TIn, Void> model) => RetirarAsync(model, Void.Value);

    // Retira o modelo (e os que estão acima dele), roda OnRunFinishing de cada um e completa seus PushAsync.
    internal async Task<bool> RetirarAsync(object modelo, object resultado)
    {
        List<Tela> retiradas;
        lock (trava)
        {
            int indice = pilha.FindLastIndex(t => ReferenceEquals(t.Modelo, modelo));
            if (indice < 0) return false;
            retiradas = pilha.GetRange(indice, pilha.Count - indice);
            pilha.RemoveRange(indice, retiradas.Count);
        }
        TopoAlterado?.Invoke(this, EventArgs.Empty);

        retiradas.Reverse();
        foreach (Tela tela in retiradas)
        {
            try { await tela.Encerrar(); }
            finally { tela.Completar(ReferenceEquals(tela.Modelo, modelo) ? resultado : null); }
        }
        return true;
    }

    private sealed record Tela(object Modelo, Func<Task> Encerrar, Action<object> Completar);
}
