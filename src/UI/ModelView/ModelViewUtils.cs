/*
 * Creates a TableView over a binding and sizes it so each column gets an equal share of the width,
 * with rows resizing proportionally.
 */
using Monosyne;
using Monosyne.Scene.V2.Widgets;
using Monosyne.Utils;
using Monosyne.MVC;

namespace SYDENOR.Common.UI.ModelView
{ 
    public class ModelViewUtils
    {
        public static TableView CreateTable(Game game, DataViewBinding binding, Size size, int columns = 1)
        {
            var tableView = new TableView(game, binding);
            InitTable(tableView, size, columns);
            return tableView;
        }

        private static void InitTable(TableView table, Size size, int columns = 1)
        {            
            table.Size = size; 
            // A width of 600 with 3 columns gives each column 200.
            table.DefaultColumnWidth = size.Width / columns;
            table.DefaultRowResizeMode = ResizeMode.Proportional;                        
        }     
    }    
}
