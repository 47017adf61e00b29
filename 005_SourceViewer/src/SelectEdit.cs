/*
 * Declares Undo and Redo, each reporting a bool result.
 */
using System.Windows;

namespace MiveVo
{
    public interface IHistory
    {
        bool Undo();
        bool Redo();
    }
}
