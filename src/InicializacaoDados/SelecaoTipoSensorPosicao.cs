using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.InicializacaoDados;

/// <summary>
/// Seleciona o tipo de sensor de posição do dispositivo: grava o tipo em Parametros.TipoAntena do DispositivoAplicativo
/// e liga a comunicação que o tipo precisa (entradas analógicas da placa mãe ou porta serial). Não há tela de seleção.
/// </summary>
public class SelecaoTipoSensorPosicao
{
    private readonly Bus bus;
    private readonly ComunicacaoSensorAnalogico comunicacaoSensorAnalogico;
    private readonly ComunicacaoPortaSerial comunicacaoPortaSerial;

    public SelecaoTipoSensorPosicao(Bus bus, ComunicacaoSensorAnalogico comunicacaoSensorAnalogico, ComunicacaoPortaSerial comunicacaoPortaSerial)
    {
        this.bus = bus;
        this.comunicacaoSensorAnalogico = comunicacaoSensorAnalogico;
        this.comunicacaoPortaSerial = comunicacaoPortaSerial;
    }

    /// <summary>
    /// Seleciona o tipo de sensor de posição do dispositivo identificado.
    /// </summary>
    public async Task SelecionarTipoSensorPosicao(IdentidadeDispositivo identidadeDispositivo, TipoSensorPosicao tipoSensorPosicao, bool permitirSeleciona, bool automaticoEmCasoDeUnicoSelecionavel)
    {
        // When the record cannot be loaded, the type is not saved, but the communication below is
        // still started.
        var consulta = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(bus, identidadeDispositivo, identidadeDispositivo).WithSync();
        if (consulta.TryGetValue(out var dispositivoAplicativo, out _))
            await GravarTipoSensorPosicao(dispositivoAplicativo, tipoSensorPosicao).WithSync();

        // Any other sensor type starts no communication.
        switch (tipoSensorPosicao)
        {
            case TipoSensorPosicao.DeadReckoningMotherboard:
                // This overload refreshes the port list and picks the first port listed.
                await comunicacaoSensorAnalogico.LigarSensorPosicaoAnalogicoPorCompleto(identidadeDispositivo).WithSync();
                break;
            case TipoSensorPosicao.Digital:
            case TipoSensorPosicao.AntenaGPS:
                await comunicacaoPortaSerial.LigarPortaSerialPorCompleto(identidadeDispositivo).WithSync();
                break;
        }
    }

    /// <summary>
    /// Seleciona o tipo de sensor de posição do dispositivo aplicativo dado (usa a porta e o baudrate gravados nele).
    /// </summary>
    public async Task SelecionarTipoSensorPosicao(DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivoAplicativo, TipoSensorPosicao tipoSensorPosicao, bool permitirSeleciona, bool automaticoEmCasoDeUnicoSelecionavel)
    {
        await GravarTipoSensorPosicao(dispositivoAplicativo, tipoSensorPosicao).WithSync();

        switch (tipoSensorPosicao)
        {
            case TipoSensorPosicao.DeadReckoningMotherboard:
                // This overload keeps the port and baud rate stored in the record.
                await comunicacaoSensorAnalogico.LigarSensorPosicaoAnalogicoPorCompleto(dispositivoAplicativo).WithSync();
                break;
            case TipoSensorPosicao.Digital:
            case TipoSensorPosicao.AntenaGPS:
                // Only the identity is passed, so the stored port and baud rate are not used on
                // the serial path.
                await comunicacaoPortaSerial.LigarPortaSerialPorCompleto(dispositivoAplicativo.Identidade.IdentidadeDispositivo).WithSync();
                break;
        }
    }

    private async Task GravarTipoSensorPosicao(DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivoAplicativo, TipoSensorPosicao tipoSensorPosicao)
    {
        // The record is changed in place before it is saved, so the caller's instance already
        // carries the new type.
        dispositivoAplicativo.Parametros.TipoAntena = tipoSensorPosicao;
        await RepositorioDispositivoAplicativoSilvicultura.Alterar(bus, dispositivoAplicativo.Identidade.IdentidadeDispositivo, dispositivoAplicativo).WithSync();
    }
}
