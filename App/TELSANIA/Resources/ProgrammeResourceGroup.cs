namespace TELSANIA.Resources {
  /// <summary>
  /// Which group a programme resource belongs to. Prefab differs from the other three groups.
  /// </summary>
  public enum ProgrammeResourceGroup {
    Plant,

    People,

    Materials,

    /// <summary>
    /// Designates a work item which is run by a prefab which
    /// then creates work items to be run by the plant, people
    /// and materials assigned in the item applying the prefab.
    /// </summary>
    Prefab
  }
}
