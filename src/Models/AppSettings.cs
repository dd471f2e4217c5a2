/*
 * Maps one row of the config.AppSettings table: a key of up to 50 characters, a required value of
 * up to 500, and a required type name of up to 100.
 */
namespace VELTADEX.UTL.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;

    [Table("config.AppSettings")]
    public class AppSettings
    {
        #region Public Properties

        [Key]
        [StringLength(50)]
        public string Chave { get; set; }
        [Required]
        [StringLength(500)]
        public string Valor { get; set; }
        [Required]
        [StringLength(100)]
        public string Tipo { get; set; }

        #endregion Public Properties
    }
}
