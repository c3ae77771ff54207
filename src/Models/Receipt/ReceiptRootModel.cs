/*
 * Receipt data held as plain fields plus three lists: detalle, baseimponible and cobros. No
 * JsonProperty attributes are present, so serializers match the lowercase property names exactly
 * as written. Every scalar except articlescount is a string, so any sum or comparison over these
 * fields needs parsing first.
 */
namespace TordeLix.Models.Receipt;

public class ReceiptRootModel
{
    public string cabecera { get; set; }
    public string anexocabecera { get; set; }
    public string pie { get; set; }
    public string numero { get; set; }
    public string vendedor { get; set; }
    public string importe { get; set; }
    public string subtotal { get; set; }
    public string impuestos { get; set; }
    public string codigo { get; set; }
    public string nombre { get; set; }
    public string empresa { get; set; }
    public string nif { get; set; }
    public string dir { get; set; }
    public string localidad { get; set; }
    public string mesa { get; set; }
    public string comensales { get; set; }
    public string divisamaq { get; set; }
    public string fecha { get; set; }
    public string dto { get; set; }
    public string rgo { get; set; }
    public string obs { get; set; }
    public string serie { get; set; }
    public string tipoimpuesto { get; set; }
    public string documento { get; set; }
    public double articlescount { get; set; }
    /// <summary>
    /// None of the three lists has an initializer, so each stays null until the creator assigns it,
    /// and code looping over them has to handle null.
    /// </summary>
    public List<ReceiptDetalleModel> detalle { get; set; }
    public List<ReceiptBaseimponibleModel> baseimponible { get; set; }
    public List<ReceiptCobroModel> cobros { get; set; }
}

/// <summary>
/// One row per tax base, with every value kept as text.
/// </summary>
public class ReceiptBaseimponibleModel
{
    public string basei { get; set; }
    public string igic { get; set; }
    public string total { get; set; }
}

public class ReceiptCobroModel
{
    public string tratamiento { get; set; }
    public string importe { get; set; }
    public string devolucion { get; set; }
}

public class ReceiptDetalleModel
{
    public string codigo { get; set; }
    public string nommaquina { get; set; }
    public string dto { get; set; }
    public string rgoeq { get; set; }
    public string importe { get; set; }
    public string importeneto { get; set; }
    public string unid { get; set; }
    public string total { get; set; }
    public string observacion { get; set; }
}
