/*
 * A breadcrumb built from path parts that reports the index of a clicked part.
 */
using System;

public interface IImportBreadCrumb : IComponent {
   event Action<int> OnPartClicked;
   void Set(params string[] parts);
}
