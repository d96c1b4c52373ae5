// Substituto simples da máquina (eletrônica + cadastro): a eletrônica — rede serial, componentes simulados, TRC e alarmes.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasAnalogica.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SaidasTransistor.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Eventos;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Maquina.Simulacao;

public sealed partial class MaquinaSimulada
{
    // Números das entradas analógicas da placa-mãe (eixos X, Y e Z) e do sensor de posição preciso.
    private static readonly int[] numerosEntradasAnalogicas = { 11, 12, 13 };
    private const int NumeroSensorPosicaoPreciso = 20;

    private CancellationTokenSource relatos;

    /// <summary>Nome da porta serial em que a eletrônica está (das configurações).</summary>
    public string PortaSerialEletronica { get; private set; }

    /// <summary>A rede eletrônica foi conectada pela porta certa e os componentes estão relatando.</summary>
    public bool Conectada { get; private set; }

    /// <summary>Intervalo entre os relatos periódicos das entradas analógicas.</summary>
    public TimeSpan IntervaloRelatos { get; set; } = TimeSpan.FromMilliseconds(500);

    public Dictionary<IdentidadeComponente, EntradaAnalogica> EntradasAnalogicas { get; } = new();
    public SensorPosicaoPrecisoSimulado SensorPosicaoPreciso { get; } = new();
    public Dictionary<IdentidadeComponente, ComponenteSimulado<StatusSensorDigitalDePosicao>> SensoresDigitaisDePosicao { get; } = new();
    public Dictionary<IdentidadeComponente, ComponenteSimulado<StatusMarcadorDePosicao>> MarcadoresDePosicao { get; } = new();
    public Dictionary<IdentidadeComponente, ComponenteSimulado<StatusIrrigadorDeMuda>> IrrigadoresDeMuda { get; } = new();
    public Dictionary<IdentidadeComponente, ComponenteSimulado<StatusSaidaTransistor>> SaidasTransistor { get; } = new();
    public List<TrcControle> TrcControles { get; } = new();
    public List<ApontamentoAlarme> ApontamentosAlarme { get; } = new();

    private void SemearEletronica()
    {
        PortaSerialEletronica = Configuracao.PortaSerialEletronica;
        foreach (var numero in numerosEntradasAnalogicas)
        {
            var identidade = new IdentidadeComponente(numero);
            EntradasAnalogicas[identidade] = new EntradaAnalogica
            {
                Identidade = identidade,
                Configuracao = new ConfiguracaoEntradaAnalogica(),
                Status = new StatusEntradaAnalogica(),
            };
        }
        SensorPosicaoPreciso.Identidade = new IdentidadeComponente(NumeroSensorPosicaoPreciso);
        // Uma placa TRC, ainda sem perfil de controle.
        TrcControles.Add(new TrcControle(
            new IdentidadeMicrocontrolador(1),
            new ConfiguracaoTrcControle { Identidade = new IdentidadeTrcControle(IdentidadeTrcControle.Tipo.Nenhum) }));
    }

    private void RegistrarEletronica()
    {
        Registrar<ConectarRedeEletronica, AvisosSessaoDoDispositivo>(Conectar);
        Registrar<ObterTodosComponentesConectados, Result<Componente[], AvisosComponente>>(ObterComponentes);
        Registrar<ObterEntradaAnalogica, Result<EntradaAnalogica, AvisosEntradaAnalogica>>(m =>
            Local(m.IdentidadeDispositivo) && Conectada && m.IdentidadeComponente != null && EntradasAnalogicas.TryGetValue(m.IdentidadeComponente, out var entrada)
                ? Result<EntradaAnalogica, AvisosEntradaAnalogica>.Success(entrada)
                : Result<EntradaAnalogica, AvisosEntradaAnalogica>.Failure(AvisosEntradaAnalogica.EntradaInexistente));
        Registrar<ConfigurarEntradaAnalogica, AvisosEntradaAnalogica>(m =>
        {
            if (!Local(m.IdentidadeDispositivo) || !Conectada || m.IdentidadeComponente == null
                || !EntradasAnalogicas.TryGetValue(m.IdentidadeComponente, out var entrada))
                return AvisosEntradaAnalogica.EntradaInexistente;
            // Guarda a própria instância recebida, como a eletrônica devolve a configuração aplicada.
            entrada.Configuracao = m.Configuracao;
            return AvisosEntradaAnalogica.NenhumAviso;
        });
        Registrar<AlterarSensorPosicaoPrecisoAnalogico, AvisosComponenteSimulado>(AlterarSensorPosicaoPreciso);

        Registrar<AlterarSensorDigitalDePosicaoManual, AvisosComponenteSimulado>(m =>
            AlterarManual(m.IdentidadeDispositivo, m.EstaHabilitado, FabricaIdentidadeComponente.IdetidadeComponente(m.ComponenteSimulado),
                m.Status, SensoresDigitaisDePosicao, (id, s) => new StatusSensorDigitalDePosicaoAlterado(id, s)));
        Registrar<AlterarMarcadorDePosicaoManual, AvisosComponenteSimulado>(m =>
            AlterarManual(m.IdentidadeDispositivo, m.EstaHabilitado, FabricaIdentidadeComponente.IdetidadeComponente(m.ComponenteSimulado),
                m.Status, MarcadoresDePosicao, (id, s) => new StatusMarcadorDePosicaoAlterado(id, s)));
        Registrar<AlterarIrrigadorDeMudaManual, AvisosComponenteSimulado>(m =>
            AlterarManual(m.IdentidadeDispositivo, m.EstaHabilitado, FabricaIdentidadeComponente.IdetidadeComponente(m.ComponenteSimulado),
                m.Status, IrrigadoresDeMuda, (id, s) => new StatusIrrigadorDeMudaAlterado(id, s)));
        // A saída a transistor não tem evento de estado nas mensagens: só guarda o novo estado.
        Registrar<AlterarSaidaTransistorManual, AvisosComponenteSimulado>(m =>
            AlterarManual<StatusSaidaTransistor, object>(m.IdentidadeDispositivo, m.EstaHabilitado, FabricaIdentidadeComponente.IdetidadeComponente(m.ComponenteSimulado),
                m.Status, SaidasTransistor, null));

        Registrar<ObterTodasTrcControle, Result<TrcControle[], AvisosTrcControle>>(m =>
            Local(m.IdentidadeDispositivo) && Conectada
                ? Result<TrcControle[], AvisosTrcControle>.Success(TrcControles.ToArray())
                : Result<TrcControle[], AvisosTrcControle>.Failure(AvisosTrcControle.MicrocontroladorInexistente));
        Registrar<ConfigurarTrcControle, AvisosTrcControle>(ConfigurarTrc);
    }

    // A rede só sobe na porta em que a eletrônica está; "Desligar" derruba a conexão anterior antes.
    private AvisosSessaoDoDispositivo Conectar(ConectarRedeEletronica mensagem)
    {
        if (!Local(mensagem.IdentidadeDispositivo))
            return AvisosSessaoDoDispositivo.SessaoNaoEncontrada;
        if (mensagem.Desligar)
            Desconectar();
        if (mensagem.Porta != PortaSerialEletronica)
            return AvisosSessaoDoDispositivo.PortaNaoEncontrada;

        Conectada = true;
        IniciarRelatos();
        return AvisosSessaoDoDispositivo.Ok;
    }

    private Result<Componente[], AvisosComponente> ObterComponentes(ObterTodosComponentesConectados mensagem)
    {
        if (!Local(mensagem.IdentidadeDispositivo) || !Conectada)
            return Result<Componente[], AvisosComponente>.Failure(AvisosComponente.DispositivoNaoConectado);

        var tipo = mensagem.IdentidadeTipoComponente;
        var identidades = new List<IdentidadeComponente>();
        if (tipo == FabricaIdentidadeTipoComponente.EntradaAnalogica)
            identidades.AddRange(EntradasAnalogicas.Keys);
        else if (tipo == FabricaIdentidadeTipoComponente.SensorPosicaoPreciso && SensorPosicaoPreciso.Configurado)
            identidades.Add(SensorPosicaoPreciso.Identidade);
        return Result<Componente[], AvisosComponente>.Success(identidades.Select(id => new Componente(id)).ToArray());
    }

    // Três formas: posição inicial, velocidades, ou as entradas dos eixos (Y, X).
    private AvisosComponenteSimulado AlterarSensorPosicaoPreciso(AlterarSensorPosicaoPrecisoAnalogico mensagem)
    {
        if (!Local(mensagem.IdentidadeDispositivo) || !Conectada)
            return AvisosComponenteSimulado.ComponenteInexistente;

        var sensor = SensorPosicaoPreciso;
        if (mensagem.PosicaoInicial is { } posicao)
        {
            sensor.PosicaoInicial = posicao;
        }
        else if (mensagem.VelocidadeLinear is { } linear && mensagem.VelocidadeAngular is { } angular)
        {
            sensor.VelocidadeLinear = linear;
            sensor.VelocidadeAngular = angular;
        }
        else
        {
            var eixoY = mensagem.EntradaAnalogicaEixoY;
            var eixoX = mensagem.EntradaAnalogicaEixoX;
            if (eixoY == null || eixoX == null || !EntradasAnalogicas.ContainsKey(eixoY) || !EntradasAnalogicas.ContainsKey(eixoX))
                return AvisosComponenteSimulado.ComponenteInexistente;
            sensor.EntradaEixoY = eixoY;
            sensor.EntradaEixoX = eixoX;
        }
        return AvisosComponenteSimulado.Nenhum;
    }

    // Liga/ajusta o componente simulado e publica o seu novo estado.
    private AvisosComponenteSimulado AlterarManual<TStatus, TEvento>(
        IdentidadeDispositivo dispositivo, bool estaHabilitado, IdentidadeComponente identidade, TStatus status,
        Dictionary<IdentidadeComponente, ComponenteSimulado<TStatus>> componentes, Func<IdentidadeComponente, TStatus, TEvento> evento)
    {
        if (!Local(dispositivo))
            return AvisosComponenteSimulado.ComponenteInexistente;

        componentes[identidade] = new ComponenteSimulado<TStatus>(estaHabilitado, status);
        if (evento != null)
            Publicar(evento(identidade, status));
        return AvisosComponenteSimulado.Nenhum;
    }

    private AvisosTrcControle ConfigurarTrc(ConfigurarTrcControle mensagem)
    {
        var trc = TrcControles.FirstOrDefault(t => t.IdentidadeMicrocontrolador == mensagem.IdentidadeMicrocontrolador);
        if (!Local(mensagem.IdentidadeDispositivo) || !Conectada || trc == null || mensagem.Configuracao == null)
            return AvisosTrcControle.MicrocontroladorInexistente;

        trc.Configuracao.Identidade = mensagem.Configuracao.Identidade;
        Publicar(TrcAlterada(trc));
        return AvisosTrcControle.NenhumAviso;
    }

    // O evento leva uma cópia, como a que chega pela rede: quem o recebe não altera a placa sem comando.
    private static TrcControleAlterada TrcAlterada(TrcControle trc) =>
        new(new TrcControle(trc.IdentidadeMicrocontrolador, new ConfiguracaoTrcControle { Identidade = trc.Configuracao.Identidade }));

    /// <summary>Publica uma leitura de cada entrada analógica (o que a eletrônica conectada faz periodicamente).</summary>
    private async Task RelatarEntradasAnalogicas()
    {
        List<StatusEntradaAnalogicaAlterado> eventos;
        lock (trava)
        {
            eventos = EntradasAnalogicas.Values.Select(entrada =>
            {
                entrada.Status = new StatusEntradaAnalogica { Valor = entrada.Status.Valor, Data = SolribexEpochDateTime.Now };
                return new StatusEntradaAnalogicaAlterado(entrada.Identidade, entrada.Status);
            }).ToList();
        }
        foreach (var evento in eventos)
            await bus.Publish(evento);
    }

    private void IniciarRelatos()
    {
        relatos?.Cancel();
        var cancelamento = relatos = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            var primeiro = true;
            while (!cancelamento.IsCancellationRequested)
            {
                await Task.Delay(IntervaloRelatos);
                if (cancelamento.IsCancellationRequested) break;
                // No primeiro relato depois de a rede subir, cada placa TRC se apresenta.
                if (primeiro)
                {
                    primeiro = false;
                    TrcControleAlterada[] placas;
                    lock (trava) placas = TrcControles.Select(TrcAlterada).ToArray();
                    foreach (var placa in placas)
                        await bus.Publish(placa);
                }
                await RelatarEntradasAnalogicas();
            }
        });
    }

    // Derruba a rede: os componentes param de relatar.
    private void Desconectar()
    {
        relatos?.Cancel();
        relatos = null;
        Conectada = false;
    }

    /// <summary>Uma leitura da antena GPS do dispositivo: posição (graus) e velocidade (km/h).</summary>
    public Task ReportarGps(double latitude, double longitude, float quilometrosPorHora) =>
        bus.Publish(new LeituraGpsAlterada(new Position2D(new(latitude), new(longitude)), new KilometrePerHour(quilometrosPorHora)));

    /// <summary>Uma ocorrência do alarme N agora, no dispositivo (completa e resumida).</summary>
    public async Task ReportarAlarme(int numeroAlarme)
    {
        ApontamentoAlarmeOcorrido ocorrido;
        lock (trava)
        {
            var identidadeAlarme = new IdentidadeAlarme(numeroAlarme);
            var agora = CoarseSolribexEpochDateTime.Now;
            var apontamento = new ApontamentoAlarme(new IdentidadeApontamentoAlarme(identidadeAlarme, agora));
            ApontamentosAlarme.Add(apontamento);
            ocorrido = new ApontamentoAlarmeOcorrido(apontamento,
                new ApontamentoAlarmeResumido(new IdentidadeApontamentoAlarmeResumido(identidadeAlarme, agora)));
        }
        await bus.Publish(ocorrido);
    }
}

/// <summary>Um componente simulado da eletrônica: habilitado ou não, e o seu último estado.</summary>
public record ComponenteSimulado<TStatus>(bool EstaHabilitado, TStatus Status);

/// <summary>O sensor de posição preciso que integra as entradas analógicas X/Y.</summary>
public class SensorPosicaoPrecisoSimulado
{
    public IdentidadeComponente Identidade { get; set; }
    public Position2D PosicaoInicial { get; set; }
    public KilometrePerHour VelocidadeLinear { get; set; }
    public ArcDegreePerSecond VelocidadeAngular { get; set; }
    public IdentidadeComponente EntradaEixoY { get; set; }
    public IdentidadeComponente EntradaEixoX { get; set; }

    /// <summary>Só existe na rede depois de receber as entradas dos dois eixos.</summary>
    public bool Configurado => EntradaEixoY != null && EntradaEixoX != null;
}
