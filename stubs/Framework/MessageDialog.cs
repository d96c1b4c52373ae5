// Substituto mínimo do diálogo de mensagens do framework Solribex (escreve no console, responde Ok).
namespace Solribex.Presentation.View;

/// <summary>Nível (estilo) de uma mensagem ao usuário.</summary>
public enum EventLevel
{
    Informacao,
    Alert,
    Danger,
    Error,
    Critical,
}

/// <summary>Botão escolhido pelo usuário num diálogo.</summary>
public enum MessageDialogResult
{
    Ok,
}

/// <summary>Diálogo do shell: escreve "[titulo] texto" em Saida e responde Ok.</summary>
public class MessageDialog
{
    private TextWriter saida;

    // Console.Out por padrão (lido na hora, para seguir um Console.SetOut posterior).
    public TextWriter Saida
    {
        get => saida ?? Console.Out;
        set => saida = value;
    }

    public Task<MessageDialogResult> ShowAsync(string mensagem, string titulo, EventLevel nivel = EventLevel.Informacao, MessageDialogResult botoes = MessageDialogResult.Ok)
    {
        Saida.WriteLine($"[{titulo}] {mensagem}");
        return Task.FromResult(MessageDialogResult.Ok);
    }
}
