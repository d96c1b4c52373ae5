/*
 * Holds one alarm entry for display: its identity, a type name, when it occurred, and date and
 * time strings built once in the constructor. The two constructors differ only in how the name is
 * chosen. One takes the Portuguese name as given. The other picks a translation that matches the
 * current culture through CarregarCulture.
 */
using Solribex.Dominio.Mensagens.ModuloValores;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura;

public class BibliotecaAlarme
{
	public BibliotecaAlarme(IdentidadeAlarme identidade, string nomePortugues, CoarseSolribexEpochDateTime dataHora)
	{
		IdentidadeAlarme = identidade;

		TipoAlarme = nomePortugues;

		DataOcorrencia = dataHora;

		// Day and month are not zero-padded, and only the minute is, so 9:05 shows as "9 : 05".
		// Data and Hora are not recomputed if DataOcorrencia is set later.
		Data = DataOcorrencia.Day.ToString() + " / " + DataOcorrencia.Month.ToString() + " / " + DataOcorrencia.Year.Value.ToString();

		Hora = DataOcorrencia.Hour.ToString() + " : " + DataOcorrencia.Minute.ToString("00");
	}

	public BibliotecaAlarme(IdentidadeAlarme identidade, TraducoesNome traducoesNome, CoarseSolribexEpochDateTime dataHora)
	{
		IdentidadeAlarme = identidade;

		TipoAlarme = CarregarCulture(traducoesNome);

		DataOcorrencia = dataHora;

		Data = DataOcorrencia.Day.ToString() + " / " + DataOcorrencia.Month.ToString() + " / " + DataOcorrencia.Year.Value.ToString();

		Hora = DataOcorrencia.Hour.ToString() + " : " + DataOcorrencia.Minute.ToString("00");
	}

	public IdentidadeAlarme IdentidadeAlarme { get; set; }
	public string TipoAlarme { get; set; }
	public CoarseSolribexEpochDateTime DataOcorrencia { get; set; }
	public string Data { get; set; }
	public string Hora { get; set; }

	private string CarregarCulture(TraducoesNome traducoesNome)
	{
		// Matching uses the exact culture name, so any other culture, such as "pt-PT" or the
		// invariant culture, falls back to the English name.
		if (System.Globalization.CultureInfo.CurrentCulture.Name == "pt-BR")
		{
			return traducoesNome.NomePortugues.ToString();
		}
		else if (System.Globalization.CultureInfo.CurrentCulture.Name == "es-AR")
		{
			return traducoesNome.NomeEspanhol.ToString();
		}
		else if (System.Globalization.CultureInfo.CurrentCulture.Name == "en-US")
		{
			return traducoesNome.NomeIngles.ToString();
		}
		else return traducoesNome.NomeIngles.ToString();
	}
}
