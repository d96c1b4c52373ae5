// Substituto mínimo das mensagens do cadastro de capacidade do produto (Solribex.Maquina.Cadastro.DominioCapacidade.*) e do seu repositório estático.
namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos
{
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;

    public static class FabricaIdentidadeAplicativo
    {
        public static IdentidadeAplicativo Silvicultura { get; } = new(1);
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;

    public record IdentidadeDispositivoAplicativo(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeAplicativo IdentidadeAplicativo);

    // Registro de um aplicativo num dispositivo, com seus parâmetros e a configuração padrão.
    public class DispositivoAplicativo<TParametros> where TParametros : class, new()
    {
        public DispositivoAplicativo() { }

        public DispositivoAplicativo(IdentidadeDispositivoAplicativo identidade, TParametros parametros, IdentidadeConfiguracaoAplicativo configuracaoPadrao)
        {
            Identidade = identidade;
            Parametros = parametros;
            ConfiguracaoPadrao = configuracaoPadrao;
        }

        public IdentidadeDispositivoAplicativo Identidade { get; set; }
        public TParametros Parametros { get; set; } = new();
        public IdentidadeConfiguracaoAplicativo ConfiguracaoPadrao { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos
{
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

    public class ParametrosAplicativoSilvicultura
    {
        public TipoSensorPosicao? TipoAntena { get; set; }
        public string Porta { get; set; }
        public uint? Baudrate { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;

    // Pede ao dispositivo destino o DispositivoAplicativo (Silvicultura) do dispositivo, criando-o se faltar.
    public record ObterOuInicializarDispositivoAplicativo(IdentidadeDispositivo Destino, IdentidadeDispositivo Dispositivo)
        : IMessage<Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>>;

    public record AlterarDispositivoAplicativo(IdentidadeDispositivo Destino, DispositivoAplicativo<ParametrosAplicativoSilvicultura> DispositivoAplicativo)
        : IMessage<AvisosDispositivoAplicativo>;

    // Só envia mensagens no Bus; quem responde é o cadastro.
    public static class RepositorioDispositivoAplicativoSilvicultura
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo destino, IdentidadeDispositivo dispositivo) =>
            bus.Send(new ObterOuInicializarDispositivoAplicativo(destino, dispositivo));

        public static Task<AvisosDispositivoAplicativo> Alterar(
            Bus bus, IdentidadeDispositivo destino, DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivoAplicativo) =>
            bus.Send(new AlterarDispositivoAplicativo(destino, dispositivoAplicativo));
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos
{
    // Informação opaca (bytes) guardada pelo cadastro.
    public class InformacaoSerializada
    {
        public InformacaoSerializada(byte[] dados) => Dados = dados;

        public byte[] Dados { get; }

        public InformacaoSerializada Clone() => new(Dados?.ToArray());
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Dispositivos.Consultas.ObterInformacaoSerializadaDoDispositivoPorDispositivo
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;

    // Serializa a informação no formato do cadastro.
    public record ObterInformacaoSerializada<T>(IdentidadeDispositivo IdentidadeDispositivo, T Informacao)
        : IMessage<Result<InformacaoSerializada, AvisosTrabalhoPorAplicacao>>;
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Consultas.ObterInformacaoTrabalho
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;

    // Lê de volta a informação serializada de um trabalho.
    public record ObterInformacaoTrabalho<T>(IdentidadeDispositivo IdentidadeDispositivo, InformacaoSerializada InformacaoSerializada)
        : IMessage<Result<T, AvisosTrabalhoPorAplicacao>>;
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados
{
    using System.Text.Json.Serialization;
    using Solribex.Mathematics.Model.Drawing;
    using Solribex.Mathematics.Model.GeoMapping;

    // Camada de pontos de um shapefile de planejamento (Coluna1 é o valor colorido pela legenda).
    public class InformacaoShapePonto
    {
        public bool Visivel { get; set; }

        [JsonIgnore]
        public LegendWithPaint Legenda { get; set; }

        public List<PontoShape> Pontos { get; set; } = [];
    }

    public class InformacaoShapeLinha { }

    public class InformacaoShapePoligono { }

    public static class ShapeMapExtensoes
    {
        // Converte as feições de ponto do mapa na camada serializável.
        public static InformacaoShapePonto ToInformacaoShapePonto(this ShapeMap shapeMap) =>
            new() { Pontos = [.. shapeMap.Pontos] };
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao
{
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
    using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
    using Solribex.Mathematics.Model.Drawing;

    // Coleção desenhável no mapa: só a legenda.
    public class ColecaoDesenhavel
    {
        public LegendWithPaint Legenda { get; set; }
    }

    public class ColecaoApontamentos<T> : ColecaoDesenhavel
    {
        public List<T> Alarmes { get; } = [];
    }

    // O que um dispositivo em trabalho produz: apontamentos de alarme e telemetrias.
    public class DispositivoTrabalhandoPorAplicacao
    {
        public IdentidadeDispositivoControlando Identidade { get; set; }
        public ColecaoApontamentos<ApontamentoAlarme> ColecaoApontamentoAlarme { get; } = new();
        public ColecaoApontamentos<ApontamentoAlarmeResumido> ColecaoApontamentoAlarmeResumido { get; } = new();
        public ColecaoDesenhavel ColecaoTelemetriaPontual { get; } = new();
        public ColecaoDesenhavel ColecaoTelemetriaPontualResumida { get; } = new();
        public ColecaoDesenhavel ColecaoTelemetriaIntermitente { get; } = new();
        public ColecaoDesenhavel ColecaoTelemetriaIntermitenteResumida { get; } = new();
        public ColecaoDesenhavel ColecaoTelemetriaContinua { get; } = new();
        public ColecaoDesenhavel ColecaoTelemetriaContinuaResumida { get; } = new();
    }
}
