/*
 * Ties a list item to a vehicle id. IsActive reports whether any entry in the client's Items has
 * that vehicle_id, and Record reads the vehicle's row from StaticDb.
 */
#region

using MMO.Client.Unity;
using UnityEngine;

#endregion

namespace UI.Garage
{
    public class VehileListItem : MonoBehaviour
    {
        public int m_iDbVhicleId;

        #region Properties

        public bool IsActive
        {
            get
            {
                // Linear scan on every read of the property.
                foreach (var item in Reseption.RcClient.Instance.Rc.Items)
                {
                    if (item.vehicle_id.Value == m_iDbVhicleId)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public StaticData.vehicle Record
        {
            get { return StaticDb.Instance.vehicle[m_iDbVhicleId]; }
        }

        #endregion
    }
}
