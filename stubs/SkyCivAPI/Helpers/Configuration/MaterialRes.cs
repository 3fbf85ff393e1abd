// Stand-in for SkyCiv's SDK (replacement of the maker's SDK): its material resource, a CSV text with one line
// "localized name,English name" per entry, read to turn localized Revit material classes and names into English.
// Concrete comes before steel: a name like "Stahlbeton" (reinforced concrete) matches "Beton" first.
namespace SkyCivAPI.Helpers.Configuration
{
    public static class MaterialRes
    {
        public static string Material_i18N_csv { get; } = string.Join("\n", new[]
        {
            "Beton,Concrete",
            "Béton,Concrete",
            "Hormigón,Concrete",
            "Calcestruzzo,Concrete",
            "Concreto,Concrete",
            "Бетон,Concrete",
            "混凝土,Concrete",
            "コンクリート,Concrete",
            "콘크리트,Concrete",
            "Stahl,Steel",
            "Acier,Steel",
            "Acero,Steel",
            "Acciaio,Steel",
            "Aço,Steel",
            "Ocel,Steel",
            "Сталь,Steel",
            "钢,Steel",
            "鋼,Steel",
            "강철,Steel",
            "Holz,Wood",
            "Bois,Wood",
            "Madera,Wood",
            "Legno,Wood",
            "Madeira,Wood",
            "Drewno,Wood",
            "Dřevo,Wood",
            "Дерево,Wood",
            "木材,Wood",
            "목재,Wood",
            "Metall,Metal",
            "Métal,Metal"
        });
    }
}
