// Substituto mínimo das mensagens de operação do produto (Solribex.Maquina.Mensagens.ModuloOperacao.*): sessão do dispositivo, apontamentos de alarme, sessão de trabalho.
namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados
{
    using Solribex.Dominio.Mensagens.ModuloOperacao;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Operadores.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Veiculos.Dados;

    public record IdentidadeCliente(int Valor);

    // Quem opera qual veículo em qual trabalho.
    public class ComandoSessaoDoDispositivo
    {
        public IdentidadeOperador IdentidadeOperador { get; set; }
        public IdentidadeVeiculo IdentidadeVeiculo { get; set; }
        public IdentidadeTrabalho IdentidadeTrabalho { get; set; }
    }

    public class ConfiguracaoSessaoDoDispositivo
    {
        public IdentidadeCliente IdentidadeCliente { get; set; }
    }

    public class SessaoDoDispositivo
    {
        public IdentidadeSessaoDoDispositivo Identidade { get; set; }
        public ComandoSessaoDoDispositivo Comando { get; set; } = new();
        public ConfiguracaoSessaoDoDispositivo Configuracao { get; set; } = new();
    }
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Dominio.Mensagens.ModuloOperacao;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;

    public enum AvisosSessaoDoDispositivo
    {
        Ok = 0,
        NenhumAviso = Ok,
        SessaoNaoEncontrada,
        PortaNaoEncontrada,
    }

    // Sem argumentos: a sessão ativa do dispositivo local.
    public record ObterSessaoDoDispositivo(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeSessaoDoDispositivo Identidade)
        : IMessage<Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>>
    {
        public ObterSessaoDoDispositivo() : this(null, null) { }
    }

    // Substitui o comando (operador, veículo, trabalho) da sessão. ConectarRedeEletronica está em stubs/Embarcado.
    public record AlterarComandoSessaoDoDispositivo(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeSessaoDoDispositivo Identidade, ComandoSessaoDoDispositivo Comando)
        : IMessage<AvisosSessaoDoDispositivo>;
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados
{
    using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
    using Solribex.Mathematics.Model.TimeDate;

    public record IdentidadeApontamentoAlarme(IdentidadeAlarme IdentidadeAlarme, CoarseSolribexEpochDateTime DataHora);

    // Uma ocorrência de alarme no dispositivo.
    public record ApontamentoAlarme(IdentidadeApontamentoAlarme Identidade);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados
{
    using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
    using Solribex.Mathematics.Model.TimeDate;

    public record IdentidadeApontamentoAlarmeResumido(IdentidadeAlarme IdentidadeAlarme, CoarseSolribexEpochDateTime DataHora);

    public record ApontamentoAlarmeResumido(IdentidadeApontamentoAlarmeResumido Identidade);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
    using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

    // Evento publicado no Bus quando um alarme ocorre no dispositivo.
    public record ApontamentoAlarmeOcorrido(ApontamentoAlarme Apontamento, ApontamentoAlarmeResumido ApontamentoResumido);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.DispositivosTrabalhando.Dados
{
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

    // O dispositivo controlando que está trabalhando agora.
    public class DispositivoTrabalhando
    {
        public IdentidadeDispositivoControlando Identidade { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados
{
    using Solribex.Maquina.Controladores.ModeloAplicacao.Geral;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
    using Solribex.Mathematics.Model.Geographic;

    // Seções, deslocamento do GPS e trabalho apontado do controlador em trabalho.
    public class SessaoDeTrabalho
    {
        public IReadOnlyList<ConfiguracaoSecao> Secoes { get; set; } = [];
        public PositionUtm2D Deslocamento { get; set; }
        public IdentidadeTrabalhoPorAplicacao IdentidadeTrabalhoPorAplicacaoApontado { get; set; }
    }
}
