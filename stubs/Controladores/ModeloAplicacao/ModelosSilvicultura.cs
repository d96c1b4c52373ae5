// Substituto mínimo dos modelos de aplicação dos controladores de Silvicultura do produto (Sensor de Muda, Marcador de Covas, Irrigação, Subsolagem).
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Geral;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Eventos;
using Solribex.Maquina.Mensagens.ModuloControlador.ParametroControlador.SensorDeMuda;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;

/// <summary>Sensor de muda: segue as leituras do sensor digital de posição.</summary>
public class ModeloAplicacaoControladorSilviculturaSensorDeMuda : ModeloAplicacaoControladorSilvicultura
{
    public ModeloAplicacaoControladorSilviculturaSensorDeMuda(Bus bus, MonitorDispositivos monitorDispositivos)
        : base(bus, monitorDispositivos, IdentidadeTipoControladorSilvicultura.SensorDeMuda)
    {
        ComandoAlteraParametro = new ComandoAplicacao(() =>
        {
            Parametros.Distancia = ParametrosEditavel.Distancia;
            return Task.CompletedTask;
        });
    }

    /// <summary>Parâmetros em uso.</summary>
    public ParametrosSensorDeMuda Parametros { get; } = new();

    /// <summary>Cópia editável pela tela; ComandoAlteraParametro a aplica em Parametros.</summary>
    public ParametrosSensorDeMuda ParametrosEditavel { get; } = new();

    public ICommand ComandoAlteraParametro { get; }

    protected override IDisposable AssinarEventos()
        => Bus.RegisterEventHandler<StatusSensorDigitalDePosicaoAlterado>((evento, _) =>
        {
            var leitura = evento.StatusSensorDigitalDePosicao;
            AtualizarStatus(leitura.EstaHabilitado, status => status with { Posicao = leitura.Posicao, Velocidade = leitura.Velocidade });
            return Task.CompletedTask;
        });
}

/// <summary>Marcador de covas: segue os disparos do marcador de posição.</summary>
public class ModeloAplicacaoControladorSilviculturaMarcadorDeCovas : ModeloAplicacaoControladorSilvicultura
{
    public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas(Bus bus, MonitorDispositivos monitorDispositivos)
        : base(bus, monitorDispositivos, IdentidadeTipoControladorSilvicultura.Marcador)
    {
    }

    // O marcador não mede velocidade: ela vem da distância entre dois disparos e do tempo (Data) entre eles.
    private Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados.StatusMarcadorDePosicao disparoAnterior;

    protected override IDisposable AssinarEventos()
        => Bus.RegisterEventHandler<StatusMarcadorDePosicaoAlterado>((evento, _) =>
        {
            var leitura = evento.StatusMarcadorDePosicao;
            var anterior = disparoAnterior;
            disparoAnterior = leitura;
            double segundos = anterior == null ? 0 : (leitura.Data.Milissegundos - anterior.Data.Milissegundos) / 1000.0;
            var velocidade = segundos > 0 ? Distancia(anterior.PosicaoFinal, leitura.PosicaoFinal) / segundos * 3.6 : 0;
            AtualizarStatus(leitura.EstaHabilitado, status => status with { Posicao = leitura.PosicaoFinal, Velocidade = new((float)velocidade) });
            return Task.CompletedTask;
        });

    // Distância em metros pela aproximação plana (pontos próximos).
    private static double Distancia(Solribex.Mathematics.Model.Geographic.Position2D de, Solribex.Mathematics.Model.Geographic.Position2D para)
    {
        double norte = (para.Latitude.Value - de.Latitude.Value) * Math.PI / 180;
        double leste = (para.Longitude.Value - de.Longitude.Value) * Math.PI / 180 * Math.Cos(de.Latitude.Value * Math.PI / 180);
        return Math.Sqrt(norte * norte + leste * leste) * Solribex.Mathematics.Model.Geographic.Position2D.RaioDaTerra;
    }
}

/// <summary>Parâmetros do controlador de irrigação por bloco de válvulas.</summary>
public class ParametrosIrrigacaoBlocoDeValvulas
{
    public float? LarguraDaSecao { get; set; }
}

/// <summary>Irrigação por bloco de válvulas: segue as válvulas do irrigador de muda, uma seção por válvula.</summary>
public class ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas : ModeloAplicacaoControladorSilvicultura
{
    public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas(Bus bus, MonitorDispositivos monitorDispositivos)
        : base(bus, monitorDispositivos, IdentidadeTipoControladorSilvicultura.IrrigacaoBlocoDeValvulas)
    {
        ComandoAlteraParametro = new ComandoAplicacao(() =>
        {
            Parametros.LarguraDaSecao = ParametrosEditavel.LarguraDaSecao;
            return Task.CompletedTask;
        });
    }

    public ParametrosIrrigacaoBlocoDeValvulas Parametros { get; } = new();

    public ParametrosIrrigacaoBlocoDeValvulas ParametrosEditavel { get; } = new();

    public ICommand ComandoAlteraParametro { get; }

    /// <summary>As seções do controlador em execução (vazio quando parado).</summary>
    public IReadOnlyList<ConfiguracaoSecao> StatusDasSessoes => Controlador?.ConfiguracaoControlador.SessaoDeTrabalho.Secoes ?? [];

    protected override IDisposable AssinarEventos()
    {
        // Ao iniciar, os parâmetros partem da largura guardada da seção.
        Parametros.LarguraDaSecao = ParametrosEditavel.LarguraDaSecao = (float?)StatusDasSessoes.FirstOrDefault()?.Largura.Value;
        return Bus.RegisterEventHandler<StatusIrrigadorDeMudaAlterado>((evento, _) =>
        {
            var leitura = evento.StatusIrrigadorDeMuda;
            var secoes = StatusDasSessoes;
            if (leitura.NumeroDaValvula > 0 && leitura.NumeroDaValvula <= secoes.Count)
                secoes[leitura.NumeroDaValvula - 1].Status = leitura.EstaHabilitado;
            AtualizarStatus(leitura.EstaHabilitado, status => status with { Posicao = leitura.PosicaoFinal, Velocidade = leitura.Velocidade });
            return Task.CompletedTask;
        });
    }
}

/// <summary>Subsolagem: só o ciclo de vida do controlador (a eletrônica não tem componente dele).</summary>
public class ModeloAplicacaoControladorSilviculturaSubsolagem : ModeloAplicacaoControladorSilvicultura
{
    public ModeloAplicacaoControladorSilviculturaSubsolagem(Bus bus, MonitorDispositivos monitorDispositivos)
        : base(bus, monitorDispositivos, IdentidadeTipoControladorSilvicultura.Subsolagem)
    {
    }

    protected override IDisposable AssinarEventos() => null;
}
