// Substituto mínimo das mensagens de controlador do produto (Solribex.Maquina.Mensagens.ModuloControlador.*): alarmes, dispositivo controlando, tipos de controlador, parâmetros.
namespace Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados
{
    using Solribex.Dominio.Mensagens.ModuloValores;

    public record IdentidadeAlarme(int Valor);

    // Definição de um alarme do catálogo.
    public record Alarme(IdentidadeAlarme Identidade, TraducoesNome TraducoesNome);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Alarmes
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Framework.Modelo.Consulta;
    using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

    public enum AvisosAlarme
    {
        Ok = 0,
        AlarmesInexistentes,
    }

    // Todos os alarmes do tipo de aplicação, paginados (início, quantidade).
    public record ObterTodosAlarmesTipoAplicacao(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoAplicacao IdentidadeTipoAplicacao, int Inicio, int Quantidade)
        : IMessage<Result<PaginaResultado<Alarme>, AvisosAlarme>>;
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados
{
    public record IdentidadeTipoAplicacao(int Valor);

    // Valor = IdentidadeTipoControladorSilvicultura (1 Marcador, 2 Subsolagem, 3 SensorDeMuda, 4 IrrigacaoBlocoDeValvulas, 5 simulado).
    public record IdentidadeTipoControlador
    {
        public IdentidadeTipoControlador() { }

        public IdentidadeTipoControlador(IdentidadeTipoAplicacao identidadeTipoAplicacao, int valor)
        {
            IdentidadeTipoAplicacao = identidadeTipoAplicacao;
            Valor = valor;
        }

        public IdentidadeTipoAplicacao IdentidadeTipoAplicacao { get; init; }
        public int Valor { get; init; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando
{
    public enum AvisosDispositivoControlando
    {
        Nenhum = 0,
        DispositivoControlandoInexistente,
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
    using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
    using Solribex.Mathematics.Model.Dimensions.Length;

    // Um controlador (tipo) de um dispositivo.
    public record IdentidadeDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoControlador IdentidadeTipoControlador);

    // O componente físico ligado a um papel do controlador.
    public class ComponenteTeorico
    {
        public IdentidadeComponente IdentidadeComponente { get; set; }
    }

    public class SecaoDispositivoControlando
    {
        public SecaoDispositivoControlando(Metre largura) => Largura = largura;

        public Metre Largura { get; set; }
        public ComponenteTeorico ComponenteTeorico0 { get; set; } = new();
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.ParametroControlador.SensorDeMuda
{
    using Solribex.Mathematics.Model.Dimensions.Length;

    // Parâmetros do controlador Sensor de Muda (Parametros / ParametrosEditavel do modelo de aplicação).
    public class ParametrosSensorDeMuda
    {
        public Metre Distancia { get; set; }
    }
}
