// Substituto mínimo do contêiner de dependências do framework Solribex (sobre Microsoft.Extensions.DependencyInjection).
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Infraestrutura.Dependency;

/// <summary>Um registro do contêiner: tipo, tempo de vida e, opcionalmente, fábrica e abstrações.</summary>
public class ContainerRegistration
{
    private readonly Type tipo;
    private readonly ServiceLifetime tempoDeVida;
    private readonly Func<IServiceProvider, object> fabrica;
    private readonly bool comAbstracoes;

    internal ContainerRegistration(Type tipo, ServiceLifetime tempoDeVida, Func<IServiceProvider, object> fabrica, bool comAbstracoes = false)
    {
        this.tipo = tipo;
        this.tempoDeVida = tempoDeVida;
        this.fabrica = fabrica;
        this.comAbstracoes = comAbstracoes;
    }

    // Também registra o tipo sob cada interface e classe base (exceto object), apontando para o mesmo registro.
    public ContainerRegistration WithAbstractions() => new(tipo, tempoDeVida, fabrica, true);

    internal void Registrar(IServiceCollection servicos)
    {
        servicos.Add(fabrica is null
            ? new ServiceDescriptor(tipo, tipo, tempoDeVida)
            : new ServiceDescriptor(tipo, fabrica, tempoDeVida));
        if (!comAbstracoes) return;

        var abstracoes = tipo.GetInterfaces().ToList();
        for (Type baseAtual = tipo.BaseType; baseAtual is not null && baseAtual != typeof(object); baseAtual = baseAtual.BaseType)
            abstracoes.Add(baseAtual);
        foreach (Type abstracao in abstracoes)
            servicos.Add(new ServiceDescriptor(abstracao, provedor => provedor.GetRequiredService(tipo), tempoDeVida));
    }
}

/// <summary>Conjunto imutável de registros; Build junta vários num único provedor de serviços.</summary>
public class ImmutableContainerBuilder
{
    private readonly ContainerRegistration[] registros;

    protected ImmutableContainerBuilder(IEnumerable<ContainerRegistration> registrations) => registros = registrations.ToArray();

    protected static ContainerRegistration CreateSingleton<T>() where T : class =>
        new(typeof(T), ServiceLifetime.Singleton, null);

    protected static ContainerRegistration CreateTransient<T>() where T : class =>
        new(typeof(T), ServiceLifetime.Transient, null);

    protected static ContainerRegistration CreateSingleton<T>(Func<IServiceProvider, T> fabrica) where T : class =>
        new(typeof(T), ServiceLifetime.Singleton, fabrica);

    // Factory<T> e PresenterBase<TModel,TIn,TOut> ficam disponíveis para qualquer tipo registrado.
    public static IServiceProvider Build(params ImmutableContainerBuilder[] builders)
    {
        var servicos = new ServiceCollection();
        foreach (ImmutableContainerBuilder builder in builders)
            foreach (ContainerRegistration registro in builder.registros)
                registro.Registrar(servicos);
        servicos.AddTransient(typeof(Factory<>));
        servicos.AddTransient(typeof(PresenterBase<,,>));
        return servicos.BuildServiceProvider();
    }
}

/// <summary>Registros do framework: Bus, navegação, diálogo, portas seriais e contexto de sincronização.</summary>
public sealed class FrameworkRegistration : ImmutableContainerBuilder
{
    public FrameworkRegistration() : base(Registros())
    {
    }

    private static IEnumerable<ContainerRegistration> Registros()
    {
        yield return CreateSingleton<Bus>();
        yield return CreateSingleton<NavigationController>();
        yield return CreateSingleton<MessageDialog>();
        yield return CreateSingleton<SerialPortFactory>();
        yield return CreateSingleton(_ => new SynchronizationContext());
    }
}
