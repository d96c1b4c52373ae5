// Substituto mínimo do Bus do framework Solribex (em memória, no mesmo processo).
namespace Solribex.Framework.Aplicacao.Messaging;

/// <summary>Mensagem (comando ou consulta) enviada pelo Bus, com o tipo da resposta.</summary>
public interface IMessage<TResponse>
{
}

/// <summary>Envolve um manipulador de evento para assinatura no Bus.</summary>
public class TransientEventMessageHandler<TEvent>(Func<TEvent, CancellationToken, Task> handler)
{
    internal Func<TEvent, CancellationToken, Task> Manipulador { get; } = handler;
}

/// <summary>
/// Bus em memória: cada tipo de mensagem tem um manipulador (o último registrado vale);
/// eventos são entregues, em ordem, a todos os assinantes do tipo publicado.
/// </summary>
public class Bus
{
    private readonly object trava = new();
    private readonly Dictionary<Type, Func<object, object>> manipuladores = [];
    private readonly List<Assinatura> assinaturas = [];

    public Task<TResponse> Send<TResponse>(IMessage<TResponse> message)
    {
        Func<object, object> manipulador;
        lock (trava) manipuladores.TryGetValue(message.GetType(), out manipulador);
        if (manipulador is null)
            throw new InvalidOperationException($"Nenhum manipulador registrado no Bus para a mensagem {message.GetType()}.");
        return Task.FromResult((TResponse)manipulador(message));
    }

    public void RegisterHandler<TMessage, TResponse>(Func<TMessage, TResponse> handler) where TMessage : IMessage<TResponse>
    {
        lock (trava) manipuladores[typeof(TMessage)] = mensagem => handler((TMessage)mensagem);
    }

    // A assinatura termina quando o IDisposable devolvido é liberado.
    public IDisposable RegisterEventHandler<TEvent>(Func<TEvent, CancellationToken, Task> handler)
    {
        var assinatura = new Assinatura(this, typeof(TEvent), (evento, cancelamento) => handler((TEvent)evento, cancelamento));
        lock (trava) assinaturas.Add(assinatura);
        return assinatura;
    }

    public IDisposable RegisterEventHandler<TEvent>(TransientEventMessageHandler<TEvent> handler) =>
        RegisterEventHandler(handler.Manipulador);

    // Aguarda cada assinante de TEvent, na ordem de assinatura (sobre uma cópia da lista).
    public async Task Publish<TEvent>(TEvent evento)
    {
        Assinatura[] destinos;
        lock (trava) destinos = assinaturas.Where(a => a.Tipo == typeof(TEvent)).ToArray();
        foreach (Assinatura assinatura in destinos)
            await assinatura.Manipulador(evento, CancellationToken.None);
    }

    private sealed class Assinatura(Bus bus, Type tipo, Func<object, CancellationToken, Task> manipulador) : IDisposable
    {
        public Type Tipo { get; } = tipo;

        public Func<object, CancellationToken, Task> Manipulador { get; } = manipulador;

        public void Dispose()
        {
            lock (bus.trava) bus.assinaturas.Remove(this);
        }
    }
}
