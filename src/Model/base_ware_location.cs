/*
 * An entity class for one location row, with no logic of its own. Its properties carry display,
 * length and required rules from System.ComponentModel.DataAnnotations and database column types
 * from DataAnnotations.Schema, and the key also carries SqlSugar's SugarColumn. It holds codes,
 * area, equipment type, name, logical layer/column/row, state and status, creator and timestamps,
 * four nullable gd integers, an order number, a light colour, and the integers task and tpgd. How
 * these rules are applied depends on the library that reads the attributes.
 */
using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Socket测试工具.Model
{
    /// <summary>
    /// Each Display name repeats its property name. Each MaxLength matches the width in its Column
    /// TypeName, for example 100 for upper_code and 200 for name, so validation and column size
    /// agree. logic_layer has no attributes, so its column type is left to the mapping library.
    /// </summary>
    public class base_ware_location
    {
        /// <summary>
        /// Required(AllowEmptyStrings = false) appears on many properties below. For strings it
        /// rejects null and empty text. For other types it only rejects null, so it can never fail
        /// on the non-nullable int status but does reject a null gd1 or update_time.
        /// </summary>
        [Key]
        [Display(Name = "id")]
        [Column(TypeName = "uniqueidentifier")]
        [Required(AllowEmptyStrings = false)]
        [SugarColumn(IsIdentity = true, IsPrimaryKey = true)]
        public Guid id { get; set; }
        /// <summary>
        /// 上机器号
        /// </summary>
        [Display(Name = "upper_code")]
        [MaxLength(100)]
        [Column(TypeName = "nvarchar(100)")]
        [Required(AllowEmptyStrings = false)]
        public string upper_code { get; set; }

        /// <summary>
        /// 下机器号
        /// </summary>
        [Display(Name = "down_code")]
        [MaxLength(100)]
        [Column(TypeName = "nvarchar(100)")]
        public string down_code { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        [Display(Name = "area")]
        [MaxLength(100)]
        [Column(TypeName = "nvarchar(100)")]
        public string area { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        [Display(Name = "equipment_type")]
        [MaxLength(100)]
        [Column(TypeName = "nvarchar(100)")]
        public string equipment_type { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [Display(Name = "name")]
        [MaxLength(200)]
        [Column(TypeName = "nvarchar(200)")]
        public string name { get; set; }
        /// <summary>
        /// 逻辑层
        /// </summary>
        public string logic_layer { get; set; }
        /// <summary>
        /// 逻辑列
        /// </summary>
        [Display(Name = "logic_col")]
        [Column(TypeName = "int")]
        public int? logic_col { get; set; }
        /// <summary>
        /// 逻辑行
        /// </summary>
        [Display(Name = "logic_row")]
        [Column(TypeName = "nvarchar(50)")]
        public string logic_row { get; set; }
        /// <summary>
        /// 料位状态
        /// </summary>
        [Display(Name = "location_state")]
        [MaxLength(100)]
        [Column(TypeName = "nvarchar(100)")]
        [Required(AllowEmptyStrings = false)]
        public string location_state { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        [Display(Name = "status")]
        [Column(TypeName = "int")]
        [Required(AllowEmptyStrings = false)]
        public int status { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        [Display(Name = "created_user")]
        [MaxLength(100)]
        [Column(TypeName = "nvarchar(100)")]
        [Required(AllowEmptyStrings = false)]
        public string created_user { get; set; }
        /// <summary>
        /// 最后心跳时间
        /// </summary>
        [Display(Name = "created_time")]
        [Column(TypeName = "datetime")]
        [Required(AllowEmptyStrings = false)]
        public DateTime created_time { get; set; }
        /// <summary>
        /// 工单1
        /// </summary>
        [Display(Name = "gd1")]
        [Column(TypeName = "int")]
        [Required(AllowEmptyStrings = false)]
        public int? gd1 { get; set; }
        /// <summary>
        /// 工单2
        /// </summary>
        [Display(Name = "gd2")]
        [Column(TypeName = "int")]
        [Required(AllowEmptyStrings = false)]
        public int? gd2 { get; set; }
        /// <summary>
        /// 工单3
        /// </summary>
        [Display(Name = "gd3")]
        [Column(TypeName = "int")]
        [Required(AllowEmptyStrings = false)]
        public int? gd3 { get; set; }
        /// <summary>
        /// 工单4
        /// </summary>
        [Display(Name = "gd4")]
        [Column(TypeName = "int")]
        [Required(AllowEmptyStrings = false)]
        public int? gd4 { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        [Display(Name = "update_time")]
        [Column(TypeName = "datetime")]
        [Required(AllowEmptyStrings = false)]
        public DateTime? update_time { get; set; }
        /// <summary>
        /// 与无线终端更新时间
        /// </summary>
        [Display(Name = "wireless_time")]
        [Column(TypeName = "datetime")]
        [Required(AllowEmptyStrings = false)]
        public DateTime? wireless_time { get; set; }
        /// <summary>
        /// 级数
        /// </summary>
        [Display(Name = "order_num")]
        [Column(TypeName = "int")]
        public int? order_num { get; set; }
        /// <summary>
        /// 灯光颜色
        /// </summary>
        [Display(Name = "light_color")]
        [Column(TypeName = "nvarchar(50")]
        public string light_color { get; set; }
        /// <summary>
        /// 类型（0-锁做，1-起升段，2-降升段，3-升起做，4-升降做）
        /// </summary>
        [Display(Name = "task")]
        [Column(TypeName = "int")]
        [Editable(true)]
        public int task { get; set; }
        /// <summary>
        /// Like task, tpgd is a non-nullable int marked Editable(true) and defaults to 0 when not
        /// set. The type codes in the comment above apply only to task.
        /// </summary>
        [Display(Name = "tpgd")]
        [Column(TypeName = "int")]
        [Editable(true)]
        public int tpgd { get; set; }

    }
}
