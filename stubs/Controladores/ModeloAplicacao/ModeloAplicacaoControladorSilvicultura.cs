// Substituto mínimo da base dos modelos de aplicação dos controladores de Silvicultura do produto (camada ModeloAplicacao).
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Geral;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Eventos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;

/// <summary>
/// O controlador de um tipo de aplicação de Silvicultura na sessão do dispositivo: inicia-o a partir do
/// DispositivoControlando guardado, acompanha os eventos de estado da eletrônica e as leituras do GPS e acumula os indicadores.
/// </summary>
public abstract class ModeloAplicacaoControladorSilvicultura : ModeloAplicacaoControlador
{
    // Abaixo desta velocidade (km/h) a máquina está parada.
    private const float VelocidadeMinimaEmMovimento = 1f;

    private readonly MonitorDispositivos monitorDispositivos;
    private readonly IdentidadeTipoControladorSilvicultura tipo;
    private IDisposable assinatura;
    private IdentidadeTrabalhoPorAplicacao trabalhoDosIndicadores;
    private DateTime instanteUltimoEstado;
    private bool componenteHabilitado;

    protected ModeloAplicacaoControladorSilvicultura(Bus bus, MonitorDispositivos monitorDispositivos, IdentidadeTipoControladorSilvicultura tipo)
    {
        Bus = bus;
        this.monitorDispositivos = monitorDispositivos;
        this.tipo = tipo;
        IdentidadeTipoControlador = new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (int)tipo);
        ComandoInicializar = new ComandoAplicacao(Inicializar);
        ComandoFinalizar = new ComandoAplicacao(() =>
        {
            Finalizar();
            return Task.CompletedTask;
        });
    }

    protected Bus Bus { get; }

    public IdentidadeTipoControlador IdentidadeTipoControlador { get; }

    /// <summary>Este controlador no dispositivo da sessão; null enquanto não há sessão.</summary>
    public IdentidadeDispositivoControlando Identidade { get; private set; }

    /// <summary>A sessão do dispositivo; a tela de configuração a entrega ao iniciar.</summary>
    public SessaoDoDispositivo SessaoDoDispositivo
    {
        get;
        set
        {
            field = value;
            Identidade = value == null
                ? null
                : new IdentidadeDispositivoControlando(value.Identidade.IdentidadeDispositivo, IdentidadeTipoControlador);
        }
    }

    public Indicadores Indicadores
    {
        get;
        private set
        {
            field = value;
            OnPropertyChanged(nameof(Indicadores));
        }
    }

    /// <summary>Verdadeiro quando uma tela de navegação (com a barra) está em uso.</summary>
    public bool ExibirBarraNavegacao
    {
        get;
        private set
        {
            field = value;
            OnPropertyChanged(nameof(ExibirBarraNavegacao));
        }
    }

    public ICommand ComandoInicializar { get; }

    public ICommand ComandoFinalizar { get; }

    public void SetNavigationMode(bool exibirBarraNavegacao)
    {
        ExibirBarraNavegacao = exibirBarraNavegacao;
    }

    /// <summary>Ao iniciar o controlador: assina no Bus o evento de estado do componente deste controlador.</summary>
    protected abstract IDisposable AssinarEventos();

    /// <summary>
    /// Aplica uma leitura da eletrônica ao estado do controlador (Status é o controlador ligado: não muda com as leituras).
    /// O tempo desde a leitura anterior vai para um só indicador, conforme a leitura que vigorou nesse intervalo.
    /// </summary>
    protected void AtualizarStatus(bool habilitado, Func<StatusControlador, StatusControlador> alterar)
    {
        var controlador = Controlador;
        if (controlador == null) return;

        var agora = DateTime.UtcNow;
        var anterior = controlador.StatusControlador;
        Acumular(componenteHabilitado, anterior.Velocidade, (float)(agora - instanteUltimoEstado).TotalSeconds);
        instanteUltimoEstado = agora;
        componenteHabilitado = habilitado;

        var novo = alterar(anterior);
        if (novo.Posicao != anterior.Posicao)
            novo = novo with { Heading = Rumo(anterior.Posicao, novo.Posicao) };
        controlador.StatusControlador = novo;
        OnPropertyChanged(nameof(Controlador.StatusControlador));
    }

    private async Task Inicializar()
    {
        var sessao = SessaoDoDispositivo;
        if (sessao == null)
        {
            var consulta = await Bus.Send(new ObterSessaoDoDispositivo()).NoSync();
            if (!consulta.TryGetValue(out sessao, out _)) return;
            SessaoDoDispositivo = sessao;
        }

        var dispositivo = sessao.Identidade.IdentidadeDispositivo;
        var resultado = await RepositorioDispositivoControlandoSilvicultura.Obter(Bus, dispositivo, Identidade).NoSync();
        if (!resultado.TryGetValue(out var dispositivoControlando, out _))
        {
            // Primeira vez deste controlador no dispositivo: uma seção de 1 m, como as telas fazem.
            resultado = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(Bus, dispositivo, dispositivo, tipo, new Metre(1)).NoSync();
            if (!resultado.TryGetValue(out dispositivoControlando, out _)) return;
        }

        var trabalho = sessao.Comando.IdentidadeTrabalho;
        var sessaoDeTrabalho = new SessaoDeTrabalho
        {
            Secoes = dispositivoControlando.Secoes.Select(secao => new ConfiguracaoSecao(secao.Largura)).ToList(),
            Deslocamento = dispositivoControlando.Deslocamento,
            IdentidadeTrabalhoPorAplicacaoApontado = trabalho == null ? null : new IdentidadeTrabalhoPorAplicacao(trabalho),
        };

        assinatura?.Dispose();
        // Os indicadores são do trabalho: recomeçam quando o trabalho muda.
        if (Indicadores == null || !Equals(trabalhoDosIndicadores, sessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado))
            Indicadores = new Indicadores { TempoProdutivo = 0, TempoImprodutivo = 0, TempoEmTranslado = 0 };
        trabalhoDosIndicadores = sessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado;
        instanteUltimoEstado = DateTime.UtcNow;
        componenteHabilitado = true;
        // O controlador fica ligado enquanto executa; as leituras da eletrônica mudam posição, velocidade e indicadores.
        Controlador = new Controlador(Identidade, new ConfiguracaoControlador(sessaoDeTrabalho), new StatusControlador { Status = true });
        assinatura = new DisposableContainer(AssinarEventos(), Bus.RegisterEventHandler<LeituraGpsAlterada>(AoLerGps));
        monitorDispositivos.MostrarTrabalhando(Identidade);
    }

    // A antena GPS move o controlador; ligado ou não, o componente fica como a sua última leitura o deixou.
    private Task AoLerGps(LeituraGpsAlterada leitura, CancellationToken cancelamento)
    {
        AtualizarStatus(componenteHabilitado, status => status with { Posicao = leitura.Posicao, Velocidade = leitura.Velocidade });
        return Task.CompletedTask;
    }

    private void Finalizar()
    {
        assinatura?.Dispose();
        assinatura = null;
        if (Controlador == null) return;
        Controlador = null;
        monitorDispositivos.RemoverTrabalhando(Identidade);
    }

    private void Acumular(bool habilitado, KilometrePerHour velocidade, float segundos)
    {
        var atual = Indicadores;
        if (habilitado)
            Indicadores = atual with { TempoProdutivo = atual.TempoProdutivo + segundos };
        else if (velocidade.Value >= VelocidadeMinimaEmMovimento)
            Indicadores = atual with { TempoEmTranslado = atual.TempoEmTranslado + segundos };
        else
            Indicadores = atual with { TempoImprodutivo = atual.TempoImprodutivo + segundos };
    }

    // Rumo (graus a partir do norte, sentido horário) de um ponto ao seguinte, pela aproximação plana.
    private static ArcDegree Rumo(Position2D de, Position2D para)
    {
        double norte = para.Latitude.Value - de.Latitude.Value;
        double leste = (para.Longitude.Value - de.Longitude.Value) * Math.Cos(de.Latitude.Value * Math.PI / 180);
        return new ArcDegree(Math.Atan2(leste, norte) * 180 / Math.PI).AbsAngle();
    }
}
