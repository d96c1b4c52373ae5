// Substituto mínimo dos tipos gerais da raiz do framework Solribex (Void, Result, DisposableContainer, WithSync/NoSync).
using System.Collections;
using System.Runtime.CompilerServices;

namespace Solribex;

/// <summary>Marcador de "sem entrada / sem resultado" da navegação.</summary>
public readonly struct Void
{
    public static Void Value => default;

    public override string ToString() => nameof(Void);
}

/// <summary>Um valor ou um aviso de erro. Em caso de sucesso o erro é default (o "Ok" dos enums Avisos*).</summary>
public readonly struct Result<TValue, TError>
{
    private readonly TValue valor;
    private readonly TError erro;
    private readonly bool sucesso;

    private Result(TValue valor, TError erro, bool sucesso)
    {
        this.valor = valor;
        this.erro = erro;
        this.sucesso = sucesso;
    }

    public static Result<TValue, TError> Success(TValue value) => new(value, default, true);

    public static Result<TValue, TError> Failure(TError error) => new(default, error, false);

    public static implicit operator Result<TValue, TError>(TValue value) => Success(value);

    public static implicit operator Result<TValue, TError>(TError error) => Failure(error);

    public bool TryGetValue(out TValue value, out TError error)
    {
        value = valor;
        error = erro;
        return sucesso;
    }

    // Mostrado ao usuário nas mensagens de erro: descreve o aviso (ou o valor, no sucesso).
    public override string ToString() => sucesso ? $"{valor}" : $"{erro}";
}

/// <summary>Guarda assinaturas (IDisposable) e libera todas de uma vez; pode ser reutilizado depois. Enumerável para aceitar `= []`.</summary>
public sealed class DisposableContainer : IDisposable, IEnumerable<IDisposable>
{
    private readonly List<IDisposable> itens = [];
    private readonly object trava = new();

    public DisposableContainer()
    {
    }

    public DisposableContainer(params IDisposable[] itens) => this.itens.AddRange(itens);

    public void Add(IDisposable item)
    {
        lock (trava) itens.Add(item);
    }

    // Idempotente e seguro durante um despacho do Bus: libera uma cópia e esvazia a lista.
    public void Dispose()
    {
        IDisposable[] liberar;
        lock (trava)
        {
            liberar = itens.ToArray();
            itens.Clear();
        }
        foreach (IDisposable item in liberar) item?.Dispose();
    }

    public IEnumerator<IDisposable> GetEnumerator()
    {
        lock (trava) return itens.ToList().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>WithSync volta ao contexto capturado (ConfigureAwait(true)); NoSync não volta (ConfigureAwait(false)).</summary>
public static class ExtensoesTarefa
{
    public static ConfiguredTaskAwaitable WithSync(this Task tarefa) => tarefa.ConfigureAwait(true);

    public static ConfiguredTaskAwaitable<T> WithSync<T>(this Task<T> tarefa) => tarefa.ConfigureAwait(true);

    public static ConfiguredTaskAwaitable NoSync(this Task tarefa) => tarefa.ConfigureAwait(false);

    public static ConfiguredTaskAwaitable<T> NoSync<T>(this Task<T> tarefa) => tarefa.ConfigureAwait(false);
}
