// Substituto simples da máquina (eletrônica + cadastro): registro no contêiner.
using Solribex.Infraestrutura.Dependency;

namespace Solribex.Maquina.Simulacao;

/// <summary>Registra a máquina simulada como singleton (uma eletrônica, um cadastro).</summary>
public sealed class MaquinaSimuladaRegistration : ImmutableContainerBuilder
{
    public MaquinaSimuladaRegistration()
        : base(new[] { CreateSingleton<MaquinaSimulada>() })
    {
    }
}
