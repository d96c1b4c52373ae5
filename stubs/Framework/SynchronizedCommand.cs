// Substituto mínimo dos comandos do framework Solribex (SynchronizedCommand e a extensão Execute()).
using System.Windows.Input;

namespace Solribex.Presentation.View;

/// <summary>Como o comando trata um novo acionamento enquanto o anterior ainda executa.</summary>
public enum SynchronizationBehavior
{
    DisableWhileExecuting,
    Ignore,
    EnqueueIfIddle,
    UI_NO_WAIT,
    AutomaticMethodBoolean,
}

/// <summary>
/// ICommand que executa sua Action / Func&lt;Task&gt;.
/// DisableWhileExecuting e Ignore descartam acionamentos durante a execução (o primeiro também desabilita CanExecute);
/// EnqueueIfIddle enfileira; os demais executam direto.
/// </summary>
public class SynchronizedCommand : ICommand
{
    private readonly Func<Task> execucao;
    private readonly SynchronizationBehavior comportamento;
    private readonly bool habilitado;
    private readonly SemaphoreSlim fila = new(1, 1);
    private int ocupado;

    public SynchronizedCommand(Action execute, SynchronizationBehavior behavior = SynchronizationBehavior.DisableWhileExecuting, bool habilitado = true)
        : this(() =>
        {
            execute();
            return Task.CompletedTask;
        }, behavior, habilitado)
    {
    }

    public SynchronizedCommand(Func<Task> execute, SynchronizationBehavior behavior = SynchronizationBehavior.DisableWhileExecuting, bool habilitado = true)
    {
        execucao = execute;
        comportamento = behavior;
        this.habilitado = habilitado;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) =>
        habilitado && !(comportamento == SynchronizationBehavior.DisableWhileExecuting && Volatile.Read(ref ocupado) == 1);

    public async void Execute(object parameter) => await ExecutarAsync();

    private async Task ExecutarAsync()
    {
        if (comportamento == SynchronizationBehavior.EnqueueIfIddle)
        {
            await fila.WaitAsync();
            try { await execucao(); }
            finally { fila.Release(); }
            return;
        }

        bool exclusivo = comportamento is SynchronizationBehavior.DisableWhileExecuting or SynchronizationBehavior.Ignore;
        if (!exclusivo)
        {
            await execucao();
            return;
        }

        if (Interlocked.Exchange(ref ocupado, 1) == 1) return;
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        try { await execucao(); }
        finally
        {
            Volatile.Write(ref ocupado, 0);
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

/// <summary>Execute() sem parâmetro para qualquer ICommand.</summary>
public static class ExtensoesComando
{
    public static void Execute(this ICommand command) => command.Execute(null);
}
