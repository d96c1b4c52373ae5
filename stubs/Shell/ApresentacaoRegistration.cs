// Substituto mínimo do registro de DI das telas do shell do terminal.
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;

namespace Solribex.Maquina.Apresentacao;

public sealed class ApresentacaoRegistration : ImmutableContainerBuilder
{
    public ApresentacaoRegistration() : base(
    [
        CreateSingleton<ModeloApresentacaoSelecaoConfiguracao>(),
        CreateSingleton<ModeloApresentacaoGerenciamentoTrabalho>(),
    ])
    {
    }
}
