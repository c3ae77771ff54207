namespace TordeLix.Models.RestaurantMenu;

using Newtonsoft.Json;
using System.Collections.Generic;

// Representa el objeto principal que contiene el grupo de elementos
public class Root
{
    [JsonProperty("groups")]
    public List<Group>? Groups { get; set; }
}

// Representa cada grupo dentro de la lista "groups"
public class Group
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    public string? Name { get; set; }
    
    [JsonProperty("urlphoto")]
    public string? Image {get; set;}

    [JsonProperty("families")]
    public List<Family>? Families { get; set; }
}

// Representa las familias dentro de cada grupo
public class Family
{
    [JsonProperty("id")]
    public int IdFamilia { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
    
    [JsonProperty("urlphoto")]
    public string Image {get; set;}

    [JsonProperty("articles")]
    public List<Article> Articles { get; set; }
}

// Representa cada artículo dentro de una familia
public class Article
{
    [JsonProperty("id")]
    public int Id { get; set; }
    
    public int Quantity {get; set;}

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("featured")]
    public bool Featured {get; set;}

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("sale_price")]
    public string Sale_price { get; set; }

    [JsonProperty("tax")]
    public string Tax { get; set; }

    [JsonProperty("urlphoto")]
    public string? Imagen { get; set; }

    [JsonProperty("calories")]
    public double Calories { get; set; }

    [JsonProperty("vegan")]
    public int Vegan { get; set; }

    [JsonProperty("vegetarian")]
    public int Vegetarian { get; set; }

    [JsonProperty("topselling")]
    public int Topselling { get; set; }
    
    [JsonProperty("combineds")]
    public string? Combineds {get; set;}

    [JsonProperty("meta_data")]
    public List<AllergensList> Allergens_list { get; set; }
}
    

// Representa la lista de alérgenos que se incluye en cada artículo
public class AllergensList
{
    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("value")]
    public List<string> Value { get; set; }
}

// Object que contiene la lista de combinados
public class RootCombinado
{
    [JsonProperty("combinados")]
    public List<Combinado>? Combinados { get; set; }
}

// Clase que representa cada combinado en la lista
public class Combinado
{
    [JsonProperty("nombre")]
    public string Nombre { get; set; }

    [JsonProperty("items")]
    public List<ElementosCombinado> Items { get; set; }
}

// Representa los elementos individuales dentro de cada combinado
public class ElementosCombinado
{
    [JsonProperty("idarticulo")]
    public int Idarticulo { get; set; }

    [JsonProperty("articulo")]
    public string Articulo { get; set; }

    [JsonProperty("PVP")]
    public string PVP { get; set; }

    [JsonProperty("IGIC")]
    public string Tax { get; set; }

    [JsonProperty("SALTAR")]
    public int Saltar { get; set; }

    [JsonProperty("UNIDS")]
    public double Unids { get; set; }
    
    [JsonProperty("IMAGEN")]
    public string Imagen {get; set;}
}
