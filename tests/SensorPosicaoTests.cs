// Seleção do tipo de sensor de posição e as comunicações com a eletrônica (analógica e serial).
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.InicializacaoDados;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados;

namespace Silvicultura.Testes;

/// <summary>
/// Checks which position-sensor type each module stores and which communication it then starts. The
/// digital sensor uses the serial port, motherboard dead reckoning uses the analog sensor, and
/// irrigation starts no communication. Each test opens a module through Ambiente, sometimes edits
/// the stored application parameters through Registro, calls InitializeSensorPosicao and waits for
/// flags, event counts or dialog text. Wrong ports show up as text in Ambiente.Dialogos, and empty
/// dialog text is asserted where no error may appear. Registro relies on exactly one application
/// device.
/// </summary>
public class SensorPosicaoTests
{
    [Fact]
    public async Task SelecaoSerial_SensorDeMuda_GravaDigitalELigaAPortaSerial()
    {
        using var ambiente = new Ambiente();
        var serial = ambiente.Obter<ComunicacaoPortaSerial>();
        var iniciada = 0;
        // Counting PortaSerialInitialized lets the test require that the serial port is
        // initialised exactly once.
        serial.PortaSerialInitialized += (_, _) => iniciada++;

        var modulo = await ambiente.AbrirModulo<ModeloApresentacaoSilviculturaSensorDeMuda>(1);
        modulo.InitializeSensorPosicao();

        // O módulo liga o sensor digital de posição simulado: o primeiro estado dele inicializa a porta serial.
        await Ambiente.Esperar(() => serial.TRCConecta);
        // Expected: Digital stored, machine connected, serial port on COM7, analog port left empty
        // and no dialog shown.
        Assert.Equal(TipoSensorPosicao.Digital, Registro(ambiente).TipoAntena);
        Assert.True(ambiente.Maquina.Conectada);
        Assert.Equal("COM7", serial.PortaSelecionada);
        Assert.Equal(string.Empty, ambiente.Obter<ComunicacaoSensorAnalogico>().PortaSelecionada);
        Assert.Equal(1, iniciada);
        Assert.Equal(string.Empty, ambiente.Dialogos.ToString());
    }

    [Fact]
    public async Task SelecaoAnalogica_RegistroDeadReckoning_InicializaOSensorAnalogicoComXYZ()
    {
        using var ambiente = new Ambiente();
        // COM7 is written as the stored port here; the wrong-port analog test passes null instead.
        var (analogico, inicializado) = await LigarAnalogico(ambiente, "COM7");

        // The count is read through the closure returned by LigarAnalogico, so the wait sees
        // events raised after the helper returned.
        await Ambiente.Esperar(() => inicializado() == 1);
        Assert.Equal(TipoSensorPosicao.DeadReckoningMotherboard, Registro(ambiente).TipoAntena);
        Assert.True(analogico.PosicaoConectado);
        // Inputs 11, 12 and 13 are expected on X, Y and Z, while the precise sensor receives only
        // X and Y.
        Assert.Equal(11, analogico.EntradaAnalogicaEixoX.Identidade.Valor);
        Assert.Equal(12, analogico.EntradaAnalogicaEixoY.Identidade.Valor);
        Assert.Equal(13, analogico.EntradaAnalogicaEixoZ.Identidade.Valor);
        var sensor = ambiente.Maquina.SensorPosicaoPreciso;
        Assert.Equal(sensor.Identidade, analogico.SensorPosicaoPrecisoAnalogico.Identidade);
        Assert.Equal(-23, sensor.PosicaoInicial.Latitude.Value);
        Assert.Equal(-47, sensor.PosicaoInicial.Longitude.Value);
        Assert.Equal((11, 12), (sensor.EntradaEixoX.Valor, sensor.EntradaEixoY.Valor));
        Assert.Equal(string.Empty, ambiente.Obter<ComunicacaoPortaSerial>().PortaSelecionada);
        Assert.Equal(string.Empty, ambiente.Dialogos.ToString());
    }

    [Fact]
    public async Task EntradasAnalogicas_DepoisDeInicializar_AtualizamStatusEReconfiguramXY()
    {
        using var ambiente = new Ambiente();
        var (analogico, inicializado) = await LigarAnalogico(ambiente, "COM7");
        await Ambiente.Esperar(() => inicializado() == 1);

        // X and Y need a status before TaskConfiguracaoEntradaAnalogica is called, otherwise there
        // is nothing to reconfigure yet.
        await Ambiente.Esperar(() => analogico.EntradaAnalogicaEixoX.Status != null && analogico.EntradaAnalogicaEixoY.Status != null);
        await analogico.TaskConfiguracaoEntradaAnalogica();

        var entradas = ambiente.Maquina.EntradasAnalogicas.Values.ToDictionary(e => e.Identidade.Valor, e => e.Configuracao);
        // X and Y must hold the very same default configuration object, while Z must not.
        Assert.Same(analogico.ConfiguracaoEntradaAnalogicaPadrao, entradas[11]);
        Assert.Same(analogico.ConfiguracaoEntradaAnalogicaPadrao, entradas[12]);
        Assert.NotSame(analogico.ConfiguracaoEntradaAnalogicaPadrao, entradas[13]);
        Assert.Equal(string.Empty, ambiente.Dialogos.ToString());
    }

    [Fact]
    public async Task SelecaoNenhuma_Irrigacao_GravaIrrigaMudaSemLigarComunicacao()
    {
        using var ambiente = new Ambiente();
        // Configuration 4 opens the irrigation valve-block module.
        var modulo = await ambiente.AbrirModulo<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>(4);

        modulo.InitializeSensorPosicao();

        await Ambiente.Esperar(() => modulo.DispositivoControlando != null);
        // IrrigaMuda is stored, the machine stays disconnected and neither port gets a value.
        Assert.Equal(TipoSensorPosicao.IrrigaMuda, Registro(ambiente).TipoAntena);
        Assert.False(ambiente.Maquina.Conectada);
        Assert.Equal(string.Empty, ambiente.Obter<ComunicacaoPortaSerial>().PortaSelecionada);
        Assert.Equal(string.Empty, ambiente.Obter<ComunicacaoSensorAnalogico>().PortaSelecionada);
    }

    [Fact]
    public async Task PortaErrada_SensorAnalogico_MostraPortaFechada()
    {
        using var ambiente = new Ambiente();
        // Sem porta gravada: "dev/ttyHSL0", onde a eletrônica não está.
        var (analogico, _) = await LigarAnalogico(ambiente, null);

        // The wait only needs some dialog text; the full trimmed text is then compared, so any
        // extra dialog would fail the test.
        await Ambiente.Esperar(() => ambiente.Dialogos.ToString().Length > 0);
        Assert.Equal("[PortaFechada] PortaNaoEncontrada", ambiente.Dialogos.ToString().Trim());
        Assert.Equal("dev/ttyHSL0", analogico.PortaSelecionada);
        Assert.False(ambiente.Maquina.Conectada);
        Assert.False(analogico.PosicaoConectado);
    }

    [Fact]
    public async Task PortaErrada_PortaSerial_MostraAsDuasPortaFechadaESegueSimulado()
    {
        // Built with port COM9, which the test expects to give PortaNaoEncontrada on the serial
        // side.
        using var ambiente = new Ambiente(porta: "COM9");
        var serial = ambiente.Obter<ComunicacaoPortaSerial>();
        var iniciada = 0;
        serial.PortaSerialInitialized += (_, _) => iniciada++;
        var modulo = await ambiente.AbrirModulo<ModeloApresentacaoSilviculturaSensorDeMuda>(1);

        modulo.InitializeSensorPosicao();

        await Ambiente.Esperar(() => modulo.DispositivoControlando != null);
        // The order matters: port not found first, then the simulated controller start; empty
        // pieces from the split are dropped.
        Assert.Equal(
            new[] { "[PortaFechada] PortaNaoEncontrada", "[PortaFechada] Inicializar Controlador Simulado" },
            ambiente.Dialogos.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        // Even after the failure the serial flag turns true and the port initialises once, but the
        // machine stays disconnected.
        Assert.True(serial.TRCConecta);
        Assert.Equal(1, iniciada);
        Assert.False(ambiente.Maquina.Conectada);
    }

    [Fact]
    public async Task ConectarPortaSerial_APlacaTrcSeApresenta_EEhReconfigurada()
    {
        using var ambiente = new Ambiente();
        // No module is opened here: the type is selected directly, and only the first TRC board is
        // watched.
        var trc = ambiente.Maquina.TrcControles[0];

        // A placa TRC ainda sem perfil se apresenta ao subir a rede.
        await ambiente.Obter<SelecaoTipoSensorPosicao>().SelecionarTipoSensorPosicao(ambiente.Maquina.Dispositivo, TipoSensorPosicao.Digital, true, true);

        // Passes once that board's configuration identity has become the expected simulated
        // controller type.
        await Ambiente.Esperar(() => trc.Configuracao.Identidade.Valor == IdentidadeTrcControle.Tipo.ControladorSimuladoParaTestesCOM1ProximoSerial);
    }


    // Um registro do aplicativo sem tipo de antena gravado segue com o tipo padrão do módulo.
    [Theory]
    [InlineData(1, TipoSensorPosicao.Digital)]
    [InlineData(2, TipoSensorPosicao.AntenaGPS)]
    [InlineData(3, TipoSensorPosicao.Aplicativo)]
    public async Task InitializeSensorPosicao_SemTipoDeAntenaGravado_GravaOPadraoDoModulo(int configuracao, TipoSensorPosicao padrao)
    {
        using var ambiente = new Ambiente();
        // dynamic lets InitializeSensorPosicao and DispositivoControlando be reached on whatever
        // concrete module is returned for the configuration.
        dynamic modulo = await ambiente.AbrirModulo<ModeloApresentacaoConfiguracaoSilvicultura>(configuracao);
        // Clearing TipoAntena after opening makes the module fall back to its default: 1 gives
        // Digital, 2 AntenaGPS, 3 Aplicativo.
        Registro(ambiente).TipoAntena = null;

        modulo.InitializeSensorPosicao();

        await Ambiente.Esperar(() => Registro(ambiente).TipoAntena == padrao && modulo.DispositivoControlando != null);
    }

    // O dispositivo já tem gravado o sensor analógico da placa-mãe (e a porta): o módulo segue pelo registro.
    private static async Task<(ComunicacaoSensorAnalogico, Func<int>)> LigarAnalogico(Ambiente ambiente, string porta)
    {
        // A 20 ms reporting interval makes input statuses arrive quickly during the waits.
        ambiente.Maquina.IntervaloRelatos = TimeSpan.FromMilliseconds(20);
        var analogico = ambiente.Obter<ComunicacaoSensorAnalogico>();
        var inicializado = 0;
        analogico.SensorAnalogicoInitialized += (_, _) => inicializado++;
        var modulo = await ambiente.AbrirModulo<ModeloApresentacaoSilviculturaSensorDeMuda>(1);
        // The parameters are written after opening and before InitializeSensorPosicao; a null
        // porta leaves no stored port.
        Registro(ambiente).TipoAntena = TipoSensorPosicao.DeadReckoningMotherboard;
        Registro(ambiente).Porta = porta;

        modulo.InitializeSensorPosicao();
        // A closure is returned instead of the count, because the count only grows after the
        // helper has returned.
        return (analogico, () => inicializado);
    }

    /// <summary>
    /// Single throws unless exactly one application device exists.
    /// </summary>
    private static ParametrosAplicativoSilvicultura Registro(Ambiente ambiente) =>
        ambiente.Maquina.DispositivosAplicativo.Values.Single().Parametros;
}
