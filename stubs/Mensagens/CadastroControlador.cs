// Substituto mínimo das mensagens do cadastro de controladores do produto (Solribex.Maquina.Cadastro.DominioControlador.*) e dos seus repositórios estáticos.
namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao
{
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

    public static class FabricaIdentidadeTipoAplicacao
    {
        public static IdentidadeTipoAplicacao Veiculo { get; } = new(1);
        public static IdentidadeTipoAplicacao Silvicultura { get; } = new(2);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador
{
    // Igual a IdentidadeTipoControlador.Valor.
    public enum IdentidadeTipoControladorSilvicultura
    {
        Marcador = 1,
        Subsolagem = 2,
        SensorDeMuda = 3,
        IrrigacaoBlocoDeValvulas = 4,
        SilviculturaSensorDeMudaSimulado = 5,
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao
{
    public class ParametroTipoAplicacaoSilvicultura { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando
{
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Mathematics.Model.Geographic;

    // Registro de um controlador de um dispositivo: seções (com o componente de cada uma), componente auxiliar e deslocamento do GPS.
    public class DispositivoControlando<TParametro> where TParametro : class, new()
    {
        public DispositivoControlando(IdentidadeDispositivoControlando identidade) => Identidade = identidade;

        public IdentidadeDispositivoControlando Identidade { get; set; }
        public TParametro Parametros { get; set; } = new();
        public List<SecaoDispositivoControlando> Secoes { get; set; } = [];
        public ComponenteTeorico ComponenteTeorico1 { get; set; } = new();
        public PositionUtm2D Deslocamento { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Mathematics.Model.Dimensions.Length;

    public record ObterDispositivoControlando(IdentidadeDispositivo Destino, IdentidadeDispositivo Dispositivo, IdentidadeTipoControladorSilvicultura Tipo)
        : IMessage<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>;

    // Devolve o registro, criando-o com uma seção por largura; larguras diferentes reescrevem as seções.
    public record ObterOuInicializarDispositivoControlando(IdentidadeDispositivo Destino, IdentidadeDispositivo Dispositivo, IdentidadeTipoControladorSilvicultura Tipo, Metre[] Larguras)
        : IMessage<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>;

    public record AlterarDispositivoControlando(IdentidadeDispositivo Destino, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> DispositivoControlando)
        : IMessage<AvisosDispositivoControlando>;

    // Só envia mensagens no Bus; quem responde é o cadastro.
    public static class RepositorioDispositivoControlandoSilvicultura
    {
        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>> Obter(
            Bus bus, IdentidadeDispositivo destino, IdentidadeDispositivoControlando identidade) =>
            Obter(bus, destino, identidade.IdentidadeDispositivo, (IdentidadeTipoControladorSilvicultura)identidade.IdentidadeTipoControlador.Valor);

        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>> Obter(
            Bus bus, IdentidadeDispositivo destino, IdentidadeDispositivo dispositivo, IdentidadeTipoControladorSilvicultura tipo) =>
            bus.Send(new ObterDispositivoControlando(destino, dispositivo, tipo));

        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo destino, IdentidadeDispositivo dispositivo, IdentidadeTipoControladorSilvicultura tipo, params Metre[] larguras) =>
            bus.Send(new ObterOuInicializarDispositivoControlando(destino, dispositivo, tipo, larguras));

        public static Task<AvisosDispositivoControlando> Alterar(
            Bus bus, IdentidadeDispositivo destino, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando) =>
            bus.Send(new AlterarDispositivoControlando(destino, dispositivoControlando));
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores
{
    public class MetasSensorSilvicultura { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes
{
    public class MetasAlarmeSilvicultura { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores
{
    public class MetasIndicadorSilvicultura { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
    using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;

    // Trabalho por aplicação com metas e resumos tipados (as metas servem também de resumo).
    public class TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>
        where TMetaSensor : class, new() where TMetaAlarme : class, new() where TMetaIndicador : class, new()
    {
        public TrabalhoPorAplicacao(
            IdentidadeTrabalhoPorAplicacao identidade, IdentidadeCliente identidadeCliente,
            InformacaoSerializada informacaoPlanejamento, InformacaoSerializada informacaoExecucao,
            DateTime? dataInicio, DateTime? dataFim,
            TMetaSensor metaSensor, TMetaAlarme metaAlarme, TMetaIndicador metaIndicador,
            TMetaSensor resumoSensor, TMetaAlarme resumoAlarme, TMetaIndicador resumoIndicador)
        {
            Identidade = identidade;
            IdentidadeCliente = identidadeCliente;
            InformacaoPlanejamento = informacaoPlanejamento;
            InformacaoExecucao = informacaoExecucao;
            DataInicio = dataInicio;
            DataFim = dataFim;
            MetaSensor = metaSensor;
            MetaAlarme = metaAlarme;
            MetaIndicador = metaIndicador;
            ResumoSensor = resumoSensor;
            ResumoAlarme = resumoAlarme;
            ResumoIndicador = resumoIndicador;
        }

        public IdentidadeTrabalhoPorAplicacao Identidade { get; }
        public IdentidadeCliente IdentidadeCliente { get; }
        public InformacaoSerializada InformacaoPlanejamento { get; }
        public InformacaoSerializada InformacaoExecucao { get; }
        public DateTime? DataInicio { get; }
        public DateTime? DataFim { get; }
        public TMetaSensor MetaSensor { get; }
        public TMetaAlarme MetaAlarme { get; }
        public TMetaIndicador MetaIndicador { get; }
        public TMetaSensor ResumoSensor { get; }
        public TMetaAlarme ResumoAlarme { get; }
        public TMetaIndicador ResumoIndicador { get; }

        // Da forma armazenada para a tipada; metas ausentes ficam vazias, informação de execução ausente fica vazia.
        public static TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador> De(TrabalhoPorAplicacao trabalho) => new(
            trabalho.Identidade, trabalho.IdentidadeCliente,
            trabalho.InformacaoPlanejamento, trabalho.InformacaoExecucao ?? new InformacaoSerializada([]),
            trabalho.DataInicio, trabalho.DataFim,
            trabalho.MetaSensor as TMetaSensor ?? new(), trabalho.MetaAlarme as TMetaAlarme ?? new(), trabalho.MetaIndicador as TMetaIndicador ?? new(),
            trabalho.ResumoSensor as TMetaSensor ?? new(), trabalho.ResumoAlarme as TMetaAlarme ?? new(), trabalho.ResumoIndicador as TMetaIndicador ?? new());

        // A forma armazenada (não genérica), enviada em AlterarTrabalhoPorAplicacao.
        public TrabalhoPorAplicacao CriarTrabalhoPorAplicacao() => new(Identidade)
        {
            IdentidadeCliente = IdentidadeCliente,
            InformacaoPlanejamento = InformacaoPlanejamento,
            InformacaoExecucao = InformacaoExecucao,
            DataInicio = DataInicio,
            DataFim = DataFim,
            MetaSensor = MetaSensor,
            MetaAlarme = MetaAlarme,
            MetaIndicador = MetaIndicador,
            ResumoSensor = ResumoSensor,
            ResumoAlarme = ResumoAlarme,
            ResumoIndicador = ResumoIndicador,
        };
    }

    // Obter (Inicializar = false) e ObterOuInicializar (Inicializar = true) do trabalho por aplicação apontado.
    public record ObterTrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>(IdentidadeDispositivo Destino, IdentidadeTrabalhoPorAplicacao Identidade, bool Inicializar)
        : IMessage<Result<TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>, AvisosTrabalhoPorAplicacao>>
        where TMetaSensor : class, new() where TMetaAlarme : class, new() where TMetaIndicador : class, new();

    // Só envia mensagens no Bus; quem responde é o cadastro.
    public static class RepositorioTrabalhoPorAplicacao
    {
        public static Task<Result<TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>, AvisosTrabalhoPorAplicacao>> ObterOuInicializar<TMetaSensor, TMetaAlarme, TMetaIndicador>(
            Bus bus, IdentidadeDispositivo destino, IdentidadeTrabalhoPorAplicacao identidade)
            where TMetaSensor : class, new() where TMetaAlarme : class, new() where TMetaIndicador : class, new() =>
            bus.Send(new ObterTrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>(destino, identidade, true));

        public static Task<Result<TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>, AvisosTrabalhoPorAplicacao>> Obter<TMetaSensor, TMetaAlarme, TMetaIndicador>(
            Bus bus, IdentidadeDispositivo destino, IdentidadeTrabalhoPorAplicacao identidade)
            where TMetaSensor : class, new() where TMetaAlarme : class, new() where TMetaIndicador : class, new() =>
            bus.Send(new ObterTrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>(destino, identidade, false));
    }
}
