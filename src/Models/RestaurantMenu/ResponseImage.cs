/*
 * Paged reply with counts and a Result list of ResultImage entries, each holding an Id,
 * Descripcion and Foto text.
 */
using Newtonsoft.Json;

namespace TordeLix.Models.RestaurantMenu;
public class ResponseImage
{
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
    public int TotalRegs { get; set; }
    public string Answer { get; set; } // Añadido para recibir la propiedad "Answer" si es necesario
    public List<ResultImage> Result { get; set; }
}

public class ResultImage
{
    public int Id { get; set; }
    public string Descripcion { get; set; }
    public string Foto { get; set; }
}
