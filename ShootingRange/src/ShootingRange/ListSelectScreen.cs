#region Using Statements
using GameStateManagement;
using BulletEngine;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion // Using Statements

namespace ShootingRange {
    // This clever little screen/menu allows the caller to provide an array
    // of objects and the menu will construct a "picker" menu for you, without
    // you having to have all the boilerplate call-back code. But, it is templated
    // so you could have a function to drawing highlighting for any generic type.

    //------------------------------------------------------------------------------[class start]

    class ListSelectScreen<T> : GameStateManagement.MenuScreen {

        //--------------------------------------------------------------

        public delegate string GetStringDescription(ref T t);
        public delegate bool IsItemLocked(ref T t);
        public delegate void OnItemSelected(int listIndex);
        public delegate void DrawHighlightedItem(ref T t, int listIndex, MenuScreen screen, GraphicsDevice device);

        // Constants and member variables.

        public ListSelectScreen(string menuTitle, T[] itemList, int listIndexStart, GetStringDescription stringFunc, IsItemLocked itemLockFunc, OnItemSelected itemSelectFunc, DrawHighlightedItem itemHighlightDrawFunc = null)
            : base(menuTitle) {

            // Save function references.

            m_StringFunc = stringFunc;
            m_ItemSelectFunc = itemSelectFunc;
            m_ItemHighlightDrawFunc = itemHighlightDrawFunc;

            m_ItemList = itemList;

            // Create the menu.

            for (int i = 0; i < m_ItemList.Length; i++) {

                string str = m_StringFunc(ref m_ItemList[i]);

                MenuEntry menu = new MenuEntry(str);

                if (itemLockFunc != null) menu.Locked = itemLockFunc(ref m_ItemList[i]);

                int capturedIndex = i;

                menu.Selected += delegate { m_ItemSelectFunc(capturedIndex); this.ExitScreen(); };
                MenuEntries.Add(menu);
            }

            MenuEntry cancel = new MenuEntry("<Cancel>");
            cancel.Selected += OnCancel;
            MenuEntries.Add(cancel);

            // Set the start index.

            SelectedEntry = listIndexStart;
        }

        //------------------------------------------------------------------------------[Draw]

        public override void Draw(DualGameTime gameTime) {

            // Do "special" item drawing if objects need that.

            if (m_ItemHighlightDrawFunc != null && SelectedEntry < m_ItemList.Length) m_ItemHighlightDrawFunc(ref m_ItemList[SelectedEntry], SelectedEntry, this, ScreenManager.Game.GraphicsDevice);

            // Call the base draw.

            base.Draw(gameTime);
        }
        
        // Member variables.

        T[] m_ItemList;
        GetStringDescription m_StringFunc;
        OnItemSelected m_ItemSelectFunc;
        DrawHighlightedItem m_ItemHighlightDrawFunc;

    }// class ListSelectScreen<T>

    //------------------------------------------------------------------------------[class end]

}// namespace ShootingRange
