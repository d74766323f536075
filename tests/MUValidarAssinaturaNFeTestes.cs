/*
 * Tests the validator on temporary files: false when unsigned, true once signed with the teste.pfx
 * key, false after an edit, and false with one window opened for a file without the NFe element or
 * a missing path.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using Xunit;

public class MUValidarAssinaturaNFeTestes
{
    MUValidarAssinaturaNFe.MUValidarAssinaturaNFe validador = new MUValidarAssinaturaNFe.MUValidarAssinaturaNFe();

    [Fact]
    public void AssinaturaValidaRetornaTrueEAlteradaOuAusenteRetornaFalse()
    {
        // Whitespace is kept so the saved file holds the exact content that gets signed.
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml("<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\"><NFe><infNFe Id=\"NFe1\"><vNF>10.00</vNF></infNFe></NFe></nfeProc>");
        string arquivo = Path.GetTempFileName();
        doc.Save(arquivo);
        Assert.False(validador.ValidarAssinaturaDigNFe(arquivo));
        var cert = new X509Certificate2("teste.pfx", "");
        var assinatura = new SignedXml(doc) { SigningKey = cert.PrivateKey };
        // The reference resolves to the infNFe element through its Id attribute.
        var referencia = new Reference("#NFe1");
        referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        referencia.AddTransform(new XmlDsigC14NTransform());
        assinatura.AddReference(referencia);
        assinatura.KeyInfo.AddClause(new KeyInfoX509Data(cert));
        assinatura.ComputeSignature();
        // The Signature element goes inside NFe, next to infNFe.
        doc.DocumentElement.FirstChild.AppendChild(doc.ImportNode(assinatura.GetXml(), true));
        doc.Save(arquivo);

        Assert.True(validador.ValidarAssinaturaDigNFe(arquivo));
        // Changing the value alters the referenced content, so its digest no longer matches.
        File.WriteAllText(arquivo, File.ReadAllText(arquivo).Replace("10.00", "99.00"));
        Assert.False(validador.ValidarAssinaturaDigNFe(arquivo));
    }

    [Fact]
    public void SemTagNFeOuArquivoIlegivelMostraMensagemERetornaFalse()
    {
        int mensagens = 0;
        // Every 100 ms the timer closes the first open form and counts it, so a modal message
        // returns without a user.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            if (Application.OpenForms.Count > 0) { mensagens++; Application.OpenForms[0].Close(); }
        };
        timer.Start();
        string arquivo = Path.GetTempFileName();
        File.WriteAllText(arquivo, "<nfeProc />");

        Assert.False(validador.ValidarAssinaturaDigNFe(arquivo));
        Assert.Equal(1, mensagens);
        Assert.False(validador.ValidarAssinaturaDigNFe(arquivo + ".inexistente"));
        Assert.Equal(2, mensagens);
        timer.Stop();
    }
}
